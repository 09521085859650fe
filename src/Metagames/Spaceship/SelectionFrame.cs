/*
 * Declares an empty component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace Galtenor.Metagames.Spaceship
{
public class SelectionFrame : MonoBehaviour
{
}
}
