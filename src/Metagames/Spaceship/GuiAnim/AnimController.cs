/*
 * Starts the GUI entry animation. It copies sequenceSpeed into the parentSpeed of the armor,
 * shield, top, weapon and cursor parts, then starts each of them. The speeds are set first so that
 * every part has its speed before its StartAnim runs.
 */
using UnityEngine;

namespace Galtenor.Metagames.Spaceship.GuiAnim
{
    public class AnimController : MonoBehaviour
    {
        public PanelUser panelArmor;
        public PanelUser panelShield;
        public PanelTop panelTop;
        public PanelWeapon panelWeapon;
        public CursorAnim cursorAnim;
        private bool testPause = false;
        public float sequenceSpeed = 3;
        private bool testBackward = false;

        public void StartAnim()
        {
            panelArmor.parentSpeed = sequenceSpeed;
            panelShield.parentSpeed = sequenceSpeed;
            panelTop.parentSpeed = sequenceSpeed;
            panelWeapon.parentSpeed = sequenceSpeed;
            cursorAnim.parentSpeed = sequenceSpeed;

            panelArmor.StartAnim();
            panelShield.StartAnim();
            panelTop.StartAnim();
            panelWeapon.StartAnim();
            cursorAnim.StartAnim();
        }
    }
}
