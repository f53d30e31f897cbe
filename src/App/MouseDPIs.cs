/*
 * Holds one MouseDPI per MouseDPIStageTypes value, built in the constructor in enum order, and
 * exposes them by position and through enumeration. The array is sized once and never replaced, so
 * Length always equals the stage count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using GARREVEX;

namespace App {


    public class MouseDPIs : IEnumerable<MouseDPI> {


        MouseDPI[] mouseDPIs;


        public MouseDPIs() {
            // Sized by the number of stage names, so stage i sits at index i only while the enum
            // values stay 0-based and consecutive.
            mouseDPIs = new MouseDPI[Enum.GetNames(typeof(MouseDPIStageTypes)).Length];
            for (int i = 0; i < mouseDPIs.Length; i++) {
                mouseDPIs[i] = new MouseDPI((MouseDPIStageTypes)i);
            }
        }

        #region IEnumerable<MouseDPI> 成员

        public MouseDPI this[int index] {
            get {
                // An index at or past Length yields null instead of throwing; a negative index
                // still reaches the array and throws.
                if (index < mouseDPIs.Length) {
                    return mouseDPIs[index];
                } else {
                    return null;
                }
            }
        }

        public int Length {
            get {
                return mouseDPIs.Length;
            }
        }
        #endregion

        #region IEnumerable 成员
        public IEnumerator<MouseDPI> GetEnumerator() {
            foreach (MouseDPI dpi in mouseDPIs) {
                yield return dpi;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }
        #endregion
    }

}
