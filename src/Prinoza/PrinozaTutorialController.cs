/*
 * Marks the Prinoza tutorial controller by type for PrinozaTutorialExecutor and adds nothing to
 * BaseTutorialController.
 */
using Galtenor.Engine.Events;
using Galtenor.Engine.Input;
using Galtenor.Tutorial;

namespace Galtenor.Prinoza
{
    public class PrinozaTutorialController : BaseTutorialController
    {
    }
}
