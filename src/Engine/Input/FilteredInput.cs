/*
 * Gatekeeper that decides which listener may receive which kind of input. With input enabled and
 * no filters, everything passes. Once filters exist, a listener passes only if a filter of that
 * input type, or of Any, names it or lists it among its children, or if it has been added as an
 * exception. FilterAction applies this check and runs the action on success. Changes are announced
 * through OnRefiltered right away and, for additions and disabling, through a single
 * OnFiltersAdded in LateUpdate, so subscribers can react after the frame's changes are done.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace Galtenor.Engine.Input
{
    public class FilteredInput : MonoBehaviour
    {
        private static FilteredInput s_FilteredInputInstance = null;
        public event Action Filtered;

        public delegate void RefilteredDelegate(IFilteredListener listener, InputType inputType);
        public event RefilteredDelegate OnRefiltered;

        public event Action<FilteredInput> OnFiltersAdded;

        private bool inputEnabled;
        public bool InputEnabled
        {
            get { return inputEnabled; }
            // Re-enabling raises a CursorOver refilter with a null listener so postponed
            // cursor-overs can be retried; disabling is counted like a filter addition, so
            // OnFiltersAdded fires at the end of the frame.
            set
            {
                inputEnabled = value;

                if (inputEnabled && OnRefiltered != null)
                    OnRefiltered(null, InputType.CursorOver);

                if (!inputEnabled)
                {
                    numFilterAddedLastFrame++;
                }
            }
        }

        private readonly FastList<InputFilter> Filters = new FastList<InputFilter>();
        /// <summary>
        /// Listeners that pass whenever input is enabled, whatever the filters.
        /// </summary>
        private readonly HashSet<IFilteredListener> IgnoreFilters = new HashSet<IFilteredListener>();

        public bool HasFilters { get { return Filters.Count > 0; } }

        protected void InitFilteredInput()
        {
            s_FilteredInputInstance = this;
            InputEnabled = true;
        }

        protected void DestroyFilteredInput()
        {
            s_FilteredInputInstance = null;
        }

        public bool AddFiltersException(IFilteredListener listener)
        {
            // Returns false for a listener already present, but the refilter event is raised
            // either way.
            bool added = IgnoreFilters.Add(listener);

            if (OnRefiltered != null)
                OnRefiltered(listener, InputType.Any);

            return added;
        }

        public bool RemoveFiltersException(IFilteredListener listener)
        {
            return IgnoreFilters.Remove(listener);
        }

        public void ClearFiltersExceptions()
        {
            IgnoreFilters.Clear();
        }

        /// <summary>
        /// Leaves exactly one default-constructed filter, so the list is no longer empty and
        /// listeners now need a match or an exception to pass.
        /// </summary>
        public void DisableAllInput()
        {
            ClearFilters();
            Filters.Add(new InputFilter());
            numFilterAddedLastFrame++;
        }

        public void ClearFilters()
        {
            Filters.Clear();

            if (OnRefiltered != null)
                OnRefiltered(null, InputType.Any);
        }

        public bool AddFilter(IFilteredListener listener, InputType type, bool isTrigger = false, bool includeChildren = false)
        {
            InputFilter filter;
            filter = new InputFilter
            {
                Type = type,
                Listener = listener,
                IsTrigger = isTrigger
            };
            return AddFilter(filter, includeChildren);
        }

        public bool AddFilter(InputFilter filter, bool includeChildren = false)
        {
            // A filter already present per IndexOf is not added again, and the call returns false
            // with no events.
            int idx = Filters.IndexOf(filter);
            if (idx < 0)
            {
                if (includeChildren && filter.Children == null)
                {
                    var comp = filter.Listener as Component;
                    if (comp != null)
                    {
                        // Children are captured once here, inactive ones included; components
                        // added under the listener later are not covered.
                        filter.Children = comp.GetComponentsInChildren<IFilteredListener>(true);
                    }
                }
                Filters.Add(filter);

                if (OnRefiltered != null)
                    OnRefiltered(filter.Listener, filter.Type);

                numFilterAddedLastFrame++;
                return true;
            }
            return false;
        }

        int numFilterAddedLastFrame;
        /// <summary>
        /// Any number of additions in one frame produce a single OnFiltersAdded, raised here, and
        /// then the count is reset.
        /// </summary>
        void LateUpdate()
        {
            if (numFilterAddedLastFrame > 0)
            {
                if (OnFiltersAdded != null)
                    OnFiltersAdded(this);
                numFilterAddedLastFrame = 0;
            }
        }

        public bool RemoveFilter(InputFilter filter)
        {
            int idx = Filters.IndexOf(filter);
            if (idx >= 0)
            {
                Filters.Remove(filter);
                return true;
            }
            return false;
        }

        private bool CheckListenerInFilter(IFilteredListener listener, InputFilter filter)
        {
            if (object.ReferenceEquals(filter.Listener, listener))
                return true;

            if (filter.Children != null)
            {
                foreach (var child in filter.Children)
                {
                    if (object.ReferenceEquals(child, listener))
                        return true;
                }
            }
            return false;
        }

        public bool PassFilters(IFilteredListener listener, InputType type, bool invokeFilteredEvent = true)
        {
            if (!InputEnabled)
                return false;

            if (Filters.Count == 0)
                return true;

            // The exception check sits inside the loop, which only runs when filters exist; the
            // empty case has already passed everything.
            foreach (var f in Filters)
            {
                if (IgnoreFilters.Contains(listener))
                {
                    return true;
                }
                if (f.Type == type || f.Type == InputType.Any)
                {
                    if (CheckListenerInFilter(listener, f))
                    {
                        // Trigger filters raise Filtered on a match unless the caller asks for a
                        // silent check, as the cursor's HandleFiltersAdded does.
                        if (invokeFilteredEvent && f.IsTrigger && Filtered != null)
                            Filtered();
                        return true;
                    }
                }
            }
            return false;
        }

        public bool FilterAction(IFilteredListener listener, InputType type, Action action)
        {
            // The result reports whether the listener passed, even when action is null.
            if (!InputEnabled)
                return false;

            if (PassFilters(listener, type))
            {
                if (action != null)
                    action();
                return true;
            }
            return false;
        }

        private static IFilteredInputUpdateDelegate s_FilteredInputUpdateDelegate;
        /// <summary>
        /// Conditional: calls to this are removed outside UNITY_EDITOR builds, so the delegate is
        /// only ever set in the editor.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public static void SetUpdateDelegate(IFilteredInputUpdateDelegate theDelegate)
        {
            s_FilteredInputUpdateDelegate = theDelegate;
        }

        [Conditional("UNITY_EDITOR")]
        private void UpdateEditorLists()
        {
            var updater = s_FilteredInputUpdateDelegate;
            if (updater != null)
            {
                updater.UpdateFilters(Filters, IgnoreFilters);
            }
        }
    }
}
