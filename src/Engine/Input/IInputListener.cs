using UnityEngine;

namespace Galtenor.Engine.Input
{
    /// <summary>
    /// Marks an object that InputController.AddListener accepts; the input sources pick the
    /// listener kinds below from the list.
    /// </summary>
    public interface IInputListener
    {
    }

    /// <summary>
    /// Each listener also implements IFilteredListener, so input filters can target it.
    /// </summary>
    public interface IInputBackListener : IFilteredListener, IInputListener
    {
        void OnBackClick();
    }

    public interface IInputClickListener : IFilteredListener, IInputListener
    {
        void OnClick();
    }

    public interface IInputDragListener : IFilteredListener, IInputListener
    {
        /// <summary>
        /// Decides whether a drag should begin at this position; it also receives the camera ray.
        /// </summary>
        bool OnShouldStartDragging(Vector3 dragPosition, Ray cameraRay);

        void OnDragMoved(Vector3 dragPosition, Ray cameraRay);

        void OnDragFinished(Vector3 dragPosition, Ray cameraRay);
    }

    public interface IInputSwipeListener : IFilteredListener, IInputListener
    {
        void OnSwipeLeft();

        void OnSwipeRight();

        void OnSwipeUp();

        void OnSwipeDown();
    }
}
