/*
 * Runs a bubble sort one comparison per sounding note and applies the compared value to that
 * note's index, so the sort can be heard. A run copies the set into a private list, optionally
 * shuffled, and each valid note then advances a position within the current pass. When the last
 * pass ends the run stops, and if auto run is on a new run starts in that same evaluation. Update
 * draws the list and the current position into the shared visualizer texture.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Toolbox;

namespace Telravan
{
    public class BubbleSortMachine : MonoManipulatorBase
    {
        [Header("Data Set")]
        [FloatArrayField(defaultLength = 2, minLength = 2, maxLength = 128, defaultValue = 0f, from = -48f, to = 48f)]
        public FloatArrayField set;
        [IntField(defaultValue = 1, from = 0, to = 1)]
        public IntField randomizeOrder;
        
        [Header("Run")]
        [IntField(defaultValue = 0, from = 0, to = 1)]
        public IntField triggerRun;
        [IntField(defaultValue = 1, from = 0, to = 1)]
        public IntField autoRun;
        [IntField(defaultValue = 1, from = 0, to = 1)]
        public IntField muteWhenNotRunning;
        
        [Header("Sort")]
        [CombinerField(defaultMode = CombinerField.Mode.Add, clampFrom = -48f, clampTo = 48f)]
        public CombinerField combineMode;
        [IntField(defaultValue = 0, from = 0, to = 1)]
        public IntField audiateAfterSwap;
        
        /// <summary>
        /// Run state is kept between evaluations. Pass counts from 1, and pass p compares positions
        /// 0 to list.Count-1-p, so position+1 stays a valid index while running.
        /// </summary>
        private bool running = false;
        private int runningLength = 0;
        
        private int pass = 0;
        private int position = 0;
        
        private List<float> list = new List<float>();

        public override Color GetColor() 
        {
            return new Color(0.1f, 0.4f, 1f);
        }

        public override string GetDescription()
        {
            return "Bubble sorts a list while applying it to the index.";
        }

        protected override MonoData OnEvaluate(MonoData data, bool isNewPattern) 
        {   
            if (isNewPattern)
            {
                running = false;
            }
            
            bool dataValid = (data.duration != 0f) && (data.volume != 0f);
            if (dataValid)
            {
                if (running == true)
                {
                    // The advance happens before the start check below, so a run started on this
                    // call compares position 0 first. For 4 values, pass 1 visits positions 0, 1
                    // and 2, pass 2 visits 0 and 1, and pass 3 visits 0. Pass then reaches 4 and
                    // the run stops after 6 comparisons.
                    position++;
                    if (position >= list.Count - pass)
                    {
                        position = 0;
                        pass++;
                        if (pass >= list.Count)
                        {
                            running = false;
                        }
                    }
                }
            }
            
            // Trigger run restarts the sort on every evaluation where it is 1 and discards the
            // progress. Auto run only starts a run when none is running.
            if ((triggerRun.Evaluate(step) == 1) || ((running == false) && (autoRun.Evaluate(step) == 1)))
            {
                list.Clear();
                if (randomizeOrder.Evaluate(step) == 1)
                {
                    for (int i = 0; i < set.GetLength(); i++)
                    {
                        // Random.Range with ints excludes its maximum, so no value is ever
                        // appended at the end; set entry 0 therefore always ends up last.
                        list.Insert(UnityEngine.Random.Range(0, list.Count), set.Evaluate(i)); // Randomize order a bit
                    }
                }
                else
                {
                    for (int i = 0; i < set.GetLength(); i++)
                    {
                        list.Add(set.Evaluate(i)); // Add in order unshuffled
                    }
                }
                pass = 1;
                position = 0;
                running = true;
            }
            
            // Rests leave only after the start check, so a run can begin on a silent step without
            // using up a comparison.
            if (dataValid == false)
            {
                return data;
            }
            
            if (running == false)
            {
                if (muteWhenNotRunning.Evaluate(step) == 1)
                {
                    return default(MonoData);
                }
                return data;
            }
            
            // Chooses whether the note uses the value at position before or after its
            // compare-and-swap with the right neighbour.
            bool audiate = audiateAfterSwap.Evaluate(step) == 1;
            
            if (audiate == false)
            {
                data.index = combineMode.Evaluate(data.index, list[position]);
            }
            if (list[position] > list[position+1])
            {
                float f = list[position];
                list[position] = list[position+1];
                list[position+1] = f;
            }
            if (audiate)
            {
                data.index = combineMode.Evaluate(data.index, list[position]);
            }

            return data;
        }

        public override void Update(bool uiChanged)
        {
            Texture2D tex = musicManager.visualizer;
            
            // With at most one value, the visualizer shrinks to a single green pixel; the early
            // return happens only on the call that changes the size.
            if (list.Count <= 1)
            {
                if ((tex.width != 1) || (tex.height != 1))
                {
                    tex.Resize(1, 1);
                    tex.SetPixel(0, 0, Color.green);
                    tex.Apply();
                    Debug.Log("Clearing visualizer");
                    return;
                }
            }
            
            if (list.Count >= 2)
            {
                if ((tex.width != list.Count) || (tex.height != 97))
                {
                    tex.Resize(list.Count, 97);
                }
            }
            
            Color32[] pixels = new Color32[tex.width * tex.height];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = new Color32(0, 0, 0, 0);
            }
            for (int i = 0; i < list.Count; i++)
            {
                // Rows 0 to 96 cover rounded values 48 down to -48, so 5 maps to row 43. Pixel i +
                // row * width marks column i: orange for the current position, light blue
                // otherwise.
                int height = Mathf.RoundToInt(-list[i]) + 48;
                pixels[i + height * list.Count] = position == i ? new Color32(255, 128, 0, 255) : new Color32(96, 192, 255, 255);
            }
            
            tex.SetPixels32(pixels);
            tex.Apply();
        }
    }
}
