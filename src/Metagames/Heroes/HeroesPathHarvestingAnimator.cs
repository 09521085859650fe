/*
 * Plays a staggered blink wave over a run of neighbouring path cells for the highlighter. Init
 * stores the curve, the duration and the shader property id, and it creates one property block per
 * cell renderer. Harvest records the first cell, the direction and the number of cells, then
 * resets the timer. DeltaUpdate is called by the highlighter and, for each cell, turns the overall
 * progress into a per-cell progress with the TimingDistributor. It passes that value through
 * harvestCurve and writes it into the cell's property block, stopping once harvestDuration has
 * passed.
 */
using UnityEngine;
using Galtenor.Tools;

namespace Galtenor.Metagames.Heroes {
    public class HeroesPathHarvestingAnimator : MonoBehaviour {

        private AnimationCurve harvestCurve;
        private HeroesPathHighlighter pathHighlighter;
        private MaterialPropertyBlock[] cellMpbs;
        private int idBlink;

        private float timer;
        private float harvestDuration = 1.5f;
        private int cellStart;
        private int cellDir;
        private int numCells;
        private bool working;

        private TimingDistributor distributor;

        public void Init(HeroesPathHighlighter pathHighlighter, float harvestDuration, 
            float harvestBlinkFactor, AnimationCurve harvestCurve, int idBlink) {

            this.pathHighlighter = pathHighlighter;
            this.harvestCurve = harvestCurve;
            this.harvestDuration = harvestDuration;
            this.idBlink = idBlink;

            var renderers = pathHighlighter.cells;

            distributor = new TimingDistributor(renderers.Length);

            // Blocks are only rebuilt when the cell count changes, so a repeated Init keeps the
            // existing ones. Each new block starts with blink 0.
            if (cellMpbs == null || cellMpbs.Length != renderers.Length) {
                cellMpbs = cellMpbs.EnsureLength(renderers.Length, true);

                for (int i = 0; i < renderers.Length; i++) {
                    var mpb = new MaterialPropertyBlock();
                    mpb.SetFloat(idBlink, 0f);
                    cellMpbs[i] = mpb;
                }
            }

            working = false;
        }

        public void Harvest(int cellStart, int cellEnd) {

            this.cellStart = cellStart;
            // The range may run in either direction. A start of 5 and an end of 0 give a direction
            // of -1 and 6 cells, visited 5, 4, …, 0.
            cellDir = cellEnd - cellStart >= 0 ? 1 : -1;

            working = true;
            timer = 0f;
            numCells = Mathf.Abs(cellEnd - cellStart) + 1;

            // The per-cell timing windows are set here once per harvest. ProgressFor reads them
            // every frame.
            distributor.DistributeOverlapped(numCells, 0.5f, 1f);
        }

        public void DeltaUpdate(float deltaTime) {
            if (!working) return;

            timer += deltaTime;
            // When time runs out, the loop stops writing, so the cells keep the values from the
            // last frame written.
            if (timer >= harvestDuration) {
                working = false;
                return;
            }

            float progress = Mathf.Clamp01(timer / harvestDuration);

            // i is the position within the wave, used for timing, and c is the actual cell index,
            // used for the renderer and its property block.
            for (int i = 0, c = cellStart; i < numCells; i++, c += cellDir) {
                var cell = pathHighlighter.cells[c];
                float p = distributor.ProgressFor(i, progress);
                float f = harvestCurve.Evaluate(Mathf.Clamp01(p));

                var mpb = cellMpbs[c];
                mpb.SetFloat(idBlink, f);
                cell.SetPropertyBlock(mpb);
            }
        }

    }
}
