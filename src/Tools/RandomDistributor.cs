/*
 * Picks distinct random indices from a range of integers, through one reusable scratch array held
 * by the instance. RandomSet draws a given number of unique indices out of 0..numElementsIn-1,
 * optionally skipping excluded ones. Distribute gives each location one stimulus index and avoids
 * repeats until every stimulus has been used, then starts a fresh round. Results go to a
 * collection, a delegate, or both. Every call on one instance reuses the same buffer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Galtenor.Tools
{
    /// <summary>
    /// Randomly distribute size-limited pool of elements to N elements
    /// </summary>
    public class RandomDistributor
    {
        /// <summary>
        /// Receives each picked index, in the order it is picked.
        /// </summary>
        public delegate void AddElementDelegate(int index);
        /// <summary>
        /// In RandomSet this is the exclude test: returning true removes that index from the
        /// candidates.
        /// </summary>
        public delegate bool ElementCondition(int index);

        /// <summary>
        /// Scratch buffer. A candidate still available holds its index, and a slot already picked
        /// holds -1. It grows when a call needs more room and never shrinks.
        /// </summary>
        private int[] array;
        
        /// <summary>
        /// Ensure the temp array has size > num
        /// </summary>
        /// <param name="capacity">Initial size (>= 4)</param>
        public RandomDistributor(int capacity = 16)
        {
            // Capacities below 4 are raised to 4, so the buffer is never empty.
            if (capacity < 4)
                capacity = 4;
            
            this.array = new int[capacity];
        }
        
        /// <summary>
        /// Only the first num slots are written. Slots past num keep older values, so the scans
        /// below stop at the live length.
        /// </summary>
        private void FillArray(int num)
        {
            for (int i = 0; i < num; i++)
                array[i] = i;
        }
        
        private void RandomSet_int(int numElementsIn, int numElementsOut, 
                                   ICollection<int> collection, AddElementDelegate addDelegate, 
                                   ElementCondition excludeFunc = null)
        {
            // The buffer is only reallocated when too small. Stale contents do not matter because
            // the fill steps below overwrite every slot that is read.
            if (array.Length < numElementsIn)
                array = new int[numElementsIn];
            
            // First check, on the raw count. It is checked again after exclusion, which can only
            // shrink the count.
            if (numElementsOut > numElementsIn)
                throw new ArgumentException("numElementsOut > numElementsIn");

            // provide the generating
            int i = 0;
            if (excludeFunc == null)
            {
                FillArray(numElementsIn);
            }
            else
            {
                // avoid fill, while check for non-exclusion
                int j = 0;
                // Walks candidate values i upward until numElementsIn slots hold kept values. Each
                // excluded value lowers the target. Example: numElementsIn 5 with index 1 excluded
                // gives array [0,2,3,4] and numElementsIn 4.
                while (j < numElementsIn)
                {
                    if (!excludeFunc(i))
                    {
                        array[j] = i;
                        j++;
                    }
                    else
                    {
                        numElementsIn--;
                    }
                    i++;
                }
            }
            
            if (numElementsOut > numElementsIn)
                throw new ArgumentException("numElementsOut > numElementsIn (after excluding)");

            while (numElementsOut > 0)
            {
                // Picks the rank of one remaining candidate. The scan below counts only slots that
                // are not -1, so picked slots are skipped without compacting the array.
                int elementsLeft = UnityEngine.Random.Range(0, numElementsIn);
                // elementsLeft: (0, numElementsIn]
                elementsLeft += 1;

                // pick unique element - pfff, ugly...
                // all non-picked are >= 0, picked = -1
                i = 0; // index in array
                int elementIndex = -1;
                // Example: array [0,-1,2,3] and elementsLeft 2. The scan counts 0, skips -1,
                // counts 2, and stops with i 3 and elementIndex 2.
                while (elementsLeft > 0)
                {
                    elementIndex = array[i];
                    if (elementIndex >= 0)
                        elementsLeft--;
                    i++;
                }

                // indeed a valid element
                // (we are sure when exit from the loop that we're here, and i - 1 points to an element)
                numElementsOut--;
                numElementsIn--;
                // Marks the picked slot as used, so later ranks skip it. numElementsIn was lowered
                // so the next rank stays within the remaining candidates.
                array[i - 1] = -1;
                if (collection != null)
                    collection.Add(elementIndex);
                if (addDelegate != null)
                    addDelegate(elementIndex);
            }
        }
        
        /// <summary>
        /// Collects the picked indices into the collection passed in; it is not cleared first.
        /// </summary>
        public void RandomSet(int numElementsIn, int numElementsOut, 
                              ICollection<int> collection, ElementCondition excludeFunc = null)
        {
            RandomSet_int(numElementsIn, numElementsOut, collection, null, excludeFunc);
        }

        /// <summary>
        /// Same as the overload above, but hands each picked index to the delegate instead.
        /// </summary>
        public void RandomSet(int numElementsIn, int numElementsOut, 
                              AddElementDelegate addDelegate, ElementCondition excludeFunc = null)
        {
            RandomSet_int(numElementsIn, numElementsOut, null, addDelegate, excludeFunc);
        }

        public void Distribute(int numLocations, int numStimuli, ICollection<int> collection)
        {
            Distribute_int(numLocations, numStimuli, collection, null);
        }

        public void Distribute(int numLocations, int numStimuli, AddElementDelegate addDelegate)
        {
            Distribute_int(numLocations, numStimuli, null, addDelegate);
        }
        
        /// <summary>
        /// One index is emitted per location, numLocations in total, unless numStimuli is zero or
        /// less, when nothing is emitted. Example: 5 locations and 3 stimuli give a full round of
        /// three distinct stimuli, then two more distinct ones drawn from a refilled set.
        /// </summary>
        private void Distribute_int(int numLocations, int numStimuli, ICollection<int> collection, AddElementDelegate 
                                                                                                       addDelegate)
        {
            // ensure the temp array has size > num
            if (array.Length < numStimuli)
                array = new int[numStimuli];
            
            // 'stimuliLeftTotal' will not be less than 'numLocations'
            while (numLocations > 0 && numStimuli > 0)
            {
                // provide the generating
                FillArray(numStimuli);
                
                // Counts the stimuli still unused in this round. When it reaches zero the outer
                // loop refills the array.
                int stimuliLeftTotal = numStimuli;
                // floor distribution over alocations to avoid stuck
                while (numLocations > 0 && stimuliLeftTotal > 0)
                {
                    // generating base random distribution
                    int stimuliLeft = UnityEngine.Random.Range(0, stimuliLeftTotal);
                    // stimuliLeft: (0, stimuliLeftTotal]
                    stimuliLeft += 1;
                    
                    // filling out stimuli - pfff, ugly...
                    // all non-used are >= 0, used = -1
                    for (int i = 0; i < numStimuli; i++)
                    {
                        // Only unused stimuli count toward the random rank. The first slot that
                        // brings the rank to zero is taken.
                        if (array[i] >= 0)
                        {
                            stimuliLeft--;
                            if (stimuliLeft <= 0)
                            {
                                int picked = array[i];
                                array[i] = -1;
                                
                                if (collection != null)
                                    collection.Add(picked);
                                
                                if (addDelegate != null)
                                    addDelegate(picked);

                                // Both counters drop together: one location is served and one
                                // stimulus is used up.
                                numLocations--;
                                stimuliLeftTotal--;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
