/*
 * Receives a new set of input filters plus listeners to leave out.
 */
using System.Collections.Generic;

namespace Galtenor.Engine.Input
{
    public interface IFilteredInputUpdateDelegate
    {
        void UpdateFilters(IEnumerable<InputFilter> filters, IEnumerable<IFilteredListener> ignored);
    }
}
