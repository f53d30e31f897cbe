/*
 * An XmlDocument that holds one macro as a list of Action elements, each with KeyCode, Delay and
 * IsKeyUp attributes. The macro is either the top-level Macro element of its own file or, when
 * SubNameInMode is set, a named Macro inside Mode/Macros. Setting FullFilePathName loads the file
 * or builds an empty macro. GetRoot and GetMacroRoot find the parent and the macro element that
 * every other method works on. Both read SubNameInMode, so it must be set before the path, because
 * the setter can call Create. Steps move in and out through list boxes and ArrayLists of
 * MacroStep. OutputToArray packs them into a byte buffer using the key-code translation methods at
 * the end.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using GARREVEX;
using GARREVEX.DLL;

namespace App.Struct {
    class MacroDocument : XmlDocument {
        #region Macro KeyValue
        /// <summary>
        /// Key codes as stored in KeyCode: each Up value is its Down value with bit 0x80 set, e.g.
        /// LeftClick 0x78 and 0xF8. Scroll uses one such pair, 0x7E and 0xFE, for its two
        /// directions.
        /// </summary>
        public enum FWMacroKeyCode {
            LeftClick_Down = 0x78,
            LeftClick_Up = 0xF8,

            RightClick_Down = 0x79,
            RightClick_Up = 0xF9,

            ScrollClick_Down = 0x7A,
            ScrollClick_Up = 0xFA,


            Back_Down = 0x7B,
            Back_Up = 0xFB,


            Foward_Down = 0x7C,
            Foward_Up = 0xFC,


            ScrollDown = 0x7E,
            ScrollUp = 0xFE,


            LCtrlDown = 0x70,
            LCtrlUP = 0xF0,

            LShiftDown = 0x71,
            LShiftUP = 0xF1,
            LAltDown = 0x72,
            LAltUP = 0xF2,
            LWinDown = 0x73,
            LWinUP = 0xF3,


            RCtrlDown = 0x74,
            RCtrlUP = 0xF4,

            RShiftDown = 0x75,
            RShiftUP = 0xF5,
            RAltDown = 0x76,
            RAltUP = 0xF6,
            RWinDown = 0x77,
            RWinUP = 0xF7
        }

        #endregion

        /// <summary>
        /// Element name of the macro root, both at document level and inside Macros.
        /// </summary>
        public const string DocTab = "Macro";

        /// <summary>
        /// Backing field for FullFilePathName; Save writes only when this has a non-empty file
        /// name.
        /// </summary>
        string fullFilePathName;
        /// <summary>
        /// Empty means the macro is the document's own root. Otherwise it is the NAME attribute
        /// that picks this macro out under Mode/Macros.
        /// </summary>
        public string SubNameInMode = "";
        /// <summary>
        /// Number of bytes the last OutputToArray call wrote.
        /// </summary>
        public int macrolength = 0;


        public string FullFilePathName {
            get {
                return fullFilePathName;
            }
            set {
                // The field is stored before Load or Create, so the Save that Create reaches
                // writes to the new path.
                fullFilePathName = value;
                if (File.Exists(fullFilePathName)) {
                    this.Load(fullFilePathName);
                } else {
                    Create();
                }
            }
        }


        /// <summary>
        /// Detaches the macro element from its parent; the change stays in memory until Save.
        /// </summary>
        public void RemoveMacroNode() {
            XmlElement root = GetMacroRoot();
            if (root != null) {
                XmlNode parent = GetRoot();
                parent.RemoveChild(root);
            }
        }
        public void Create() {
            #region Create

            // For a standalone macro the whole document, declaration included, is wiped. For a
            // named macro only the matching Macro is removed, and its siblings in Mode/Macros
            // stay.
            if (string.IsNullOrEmpty(SubNameInMode)) {
                this.RemoveAll();
            } else {
                XmlElement root = GetMacroRoot();
                if (root != null) {
                    GetRoot().RemoveChild(root);
                }
            }

            // After the removal above this is normally null, so a fresh element is built. The else
            // branch clears a Macro that still matches, such as a second one with the same NAME.
            XmlElement macroRoot = GetMacroRoot();
            if (macroRoot == null) {
                XmlNode parentRoot = GetRoot();
                macroRoot = this.CreateElement(DocTab);
                parentRoot.AppendChild(macroRoot);
                // The XML declaration is added only at document level, in front of the new root.
                if (parentRoot is XmlDocument) {
                    var xmldecl = this.CreateXmlDeclaration("1.0", "UTF-8", "yes");
                    this.InsertBefore(xmldecl, macroRoot);
                }
                if (!string.IsNullOrEmpty(SubNameInMode)) {
                    macroRoot.SetAttribute("NAME", SubNameInMode);
                }

                // Stamps a new ID and saves, so Create writes the file whenever the path has a
                // file name.
                SetCreateID();
            } else {
                macroRoot.RemoveAll();
            }

            #endregion
        }

        public XmlNode GetRoot() { //for mouse child profile.

            XmlNode parentRoot;

            if (string.IsNullOrEmpty(SubNameInMode)) {
                parentRoot = this;
            } else {
                #region second level

                // Expects a Mode element at document level; Macros is added under it on first use.
                XmlNode docRoot = this.SelectSingleNode("Mode");
                parentRoot = docRoot.SelectSingleNode("Macros");
                if (parentRoot == null) {
                    XmlElement tempRoot = this.CreateElement("Macros");
                    docRoot.AppendChild(tempRoot);
                    parentRoot = tempRoot;
                }
                #endregion
            }
            return parentRoot;
        }

        public XmlElement GetMacroRoot() {
            XmlElement macroRoot = null;
            XmlNode parentRoot = GetRoot();
            if (string.IsNullOrEmpty(SubNameInMode)) {
                // Top-level case: the first Macro child of the document, or null.
                macroRoot = (XmlElement)parentRoot.SelectSingleNode(DocTab);
            } else {

                // Named case: the first Macro under Macros whose NAME equals SubNameInMode
                // exactly; with no match the result stays null.
                XmlNodeList list = parentRoot.SelectNodes(DocTab);

                foreach (XmlElement e in list) {

                    if (e.GetAttribute("NAME") == SubNameInMode) {

                        macroRoot = e;
                        break;
                    }

                }

            }

            return macroRoot;
        }

        public void SetCreateID() {
            XmlElement root = GetMacroRoot();
            if (root != null) {
                // Masking with Int32.MaxValue clears the sign bit, so a tick count that has
                // wrapped negative still gives a non-negative ID; e.g. -5 (0xFFFFFFFB) becomes
                // 2147483643.
                int id = (Environment.TickCount & Int32.MaxValue);
                root.SetAttribute("ID", Convert.ToString(id));
                Save();
            }

        }

        public int GetCreateID() {
            int id = 0;
            XmlElement root = GetMacroRoot();
            if (root != null) {
                // Stays 0 when there is no macro element.
                id = PublicObj.GetXmlChildNodeAttributeInt(root, "ID");
            }
            return id;
        }

        public void Save() {
            // An unset path, or one with no file name part, skips the write.
            string name = System.IO.Path.GetFileNameWithoutExtension(fullFilePathName);
            if (!string.IsNullOrEmpty(name)) {
                Save(FullFilePathName);
            }
        }

        public void CopyFromListBox(ListBox lb) {
            XmlElement root = GetMacroRoot();
            // A missing macro is created first so the list box steps have somewhere to go.
            if (lb != null && root == null) {
                Create();
                root = GetMacroRoot();
            }
            if (lb != null && root != null) {
                // Every existing Action is removed one at a time before the items are appended in
                // list order, so the macro ends as a copy of the list. Nothing is saved here.
                XmlNode temp = root.SelectSingleNode("Action");
                while (temp != null) {
                    root.RemoveChild(temp);
                    temp = root.SelectSingleNode("Action");
                }
                // Each item must be a MacroStep. KeyCode is written as a decimal number and
                // IsKeyUp as "True" or "False".
                foreach (MacroStep ms in lb.Items) {

                    XmlElement action = CreateElement("Action");
                    action.SetAttribute("KeyCode", Convert.ToString((int)ms.map));
                    action.SetAttribute("Delay", Convert.ToString(ms.wDelay));
                    action.SetAttribute("IsKeyUp", Convert.ToString(ms.IsKeyUp));
                    root.AppendChild(action);
                }
            } else {
                // A null list box resets the macro to empty instead.
                Create();
            }
        }

        /// <summary>
        /// Replaces the list box contents with one MacroStep per child of the macro element,
        /// reading the attributes CopyFromListBox writes. Every child must be an element.
        /// </summary>
        public void OutputToListBox(ListBox lb) {
            XmlElement root = GetMacroRoot();
            if (lb != null) {
                lb.Items.Clear();
                MacroStep ms;

                foreach (XmlElement action in root.ChildNodes) {
                    ms = new MacroStep();

                    // KeyCode is narrowed to a byte, so a stored value above 255 loses its high
                    // bits; e.g. 300 would become 44.
                    ms.map = (byte)PublicObj.GetXmlChildNodeAttributeInt(action, "KeyCode");
                    ms.wDelay = PublicObj.GetXmlChildNodeAttributeInt(action, "Delay");
                    ms.IsKeyUp = PublicObj.GetXmlChildNodeValueBool(action, "IsKeyUp");
                    lb.Items.Add(ms);
                }
            }
        }

        /// <summary>
        /// Builds a fresh list of MacroStep from the macro's children; an absent macro gives an
        /// empty list.
        /// </summary>
        public ArrayList OutputToArrayList() {
            ArrayList list = new ArrayList();
            XmlElement root = GetMacroRoot();
            if (root != null) {
                MacroStep ms;
                foreach (XmlElement action in root.ChildNodes) {
                    ms = new MacroStep();
                    ms.map = (byte)PublicObj.GetXmlChildNodeAttributeInt(action, "KeyCode");
                    ms.wDelay = PublicObj.GetXmlChildNodeAttributeInt(action, "Delay");
                    ms.IsKeyUp = PublicObj.GetXmlChildNodeValueBool(action, "IsKeyUp");
                    list.Add(ms);
                }
            }
            return list;
        }
        /// <summary>
        /// Reads the same attributes the same way as OutputToArrayList and returns an equal list.
        /// </summary>
        public ArrayList OutputToArrayListKBhook() {
            ArrayList list = new ArrayList();
            XmlElement root = GetMacroRoot();
            if (root != null) {
                MacroStep ms;
                foreach (XmlElement action in root.ChildNodes) {
                    ms = new MacroStep();
                    ms.map = (byte)PublicObj.GetXmlChildNodeAttributeInt(action, "KeyCode");
                    ms.wDelay = PublicObj.GetXmlChildNodeAttributeInt(action, "Delay");
                    ms.IsKeyUp = PublicObj.GetXmlChildNodeValueBool(action, "IsKeyUp");
                    list.Add(ms);
                }
            }
            return list;
        }
        /// <summary>
        /// Same rewrite as CopyFromListBox, except that a null list leaves the existing Actions in
        /// place once the macro is sure to exist.
        /// </summary>
        public void CopyFormArrayList(ArrayList stepList) {
            XmlElement root = GetMacroRoot();
            if (root == null) {
                Create();
                root = GetMacroRoot();
            }


            if (stepList != null && root != null) {
                XmlNode temp = root.SelectSingleNode("Action");
                while (temp != null) {
                    root.RemoveChild(temp);
                    temp = root.SelectSingleNode("Action");
                }
                foreach (MacroStep ms in stepList) {

                    XmlElement action = CreateElement("Action");
                    action.SetAttribute("KeyCode", Convert.ToString((int)ms.map));
                    action.SetAttribute("Delay", Convert.ToString(ms.wDelay));
                    action.SetAttribute("IsKeyUp", Convert.ToString(ms.IsKeyUp));
                    root.AppendChild(action);
                }
            }
        }

        /// <summary>
        /// True only when both lists have the same length and every step matches in key code, delay
        /// and key-up flag, position by position. A single differing Delay anywhere gives false.
        /// </summary>
        public bool IsSameArrayList(ArrayList stepList) {
            bool result = true;
            ArrayList list = this.OutputToArrayList();
            if (list.Count == stepList.Count) {
                for (int i = 0; i < list.Count; i++) {
                    MacroStep s1 = (MacroStep)list[i];
                    MacroStep s2 = (MacroStep)stepList[i];

                    if (s1.map != s2.map ||
                        s1.wDelay != s2.wDelay ||
                        s1.IsKeyUp != s2.IsKeyUp) {

                        result = false;
                        break;
                    }
                }
            } else {
                result = false;
            }
            return result;
        }
        //KBhook 使用 （FW -> GetVritald
        public int OutputToArray(byte[] content) {
            XmlElement root = GetMacroRoot();
            MacroStep ms;
            int x = 0, index = 0;

            foreach (XmlElement action in root.ChildNodes) {
                ms = new MacroStep();

                ms.map = (byte)PublicObj.GetXmlChildNodeAttributeInt(action, "KeyCode");
                ms.IsKeyUp = PublicObj.GetXmlChildNodeValueBool(action, "IsKeyUp");
                // Key steps carry only their code; delays are packed only from steps with KeyCode
                // 0.
                if (ms.map != 0) {
                    // The stored code and its up flag go through KBHookTurnFwkey to get the byte
                    // that is written.
                    x = KBHookTurnFwkey(ms.map, ms.IsKeyUp);

                    content[index] = (byte)x;
                    #region
                    // On key up, bit 0x80 is forced on except for the scroll codes 0x7E and 0xFE,
                    // which are left as returned. A returned 0x04 on key up becomes 0x84, while
                    // LeftClick_Up 0xF8 already has the bit.
                    if (ms.IsKeyUp && x != 0x7E && x != 0xFE) {
                        content[index] |= 0x80;
                    }

                    #endregion
                    index++;
                }
                if (ms.map == 0) {
                    ms.wDelay = PublicObj.GetXmlChildNodeAttributeInt(action, "Delay");

                    // The index AddDelay returns becomes the next write position. Convert.ToUInt16
                    // throws OverflowException for a Delay below 0 or above 65535.
                    index = HidStruct.MacroDATA.AddDelay(content, index, Convert.ToUInt16(ms.wDelay));
                }
            }
            // index has advanced past every byte written, so it equals the packed length.
            macrolength = index;

            return macrolength;
        }
        //KBhook 使用 （FW -> GetVritald
        public byte FwkeyTurnKBHook(int fwmap) {
            byte map;

            if (fwmap == (byte)MacroDocument.FWMacroKeyCode.LeftClick_Down || fwmap == (byte)MacroDocument.FWMacroKeyCode.LeftClick_Up)
                map = (byte)KBHook.VKCode.VK_MENUDOWN;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.RightClick_Down || fwmap == (byte)MacroDocument.FWMacroKeyCode.RightClick_Up)
                map = (byte)KBHook.VKCode.VK_MENURECLICK;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.ScrollClick_Down || fwmap == (byte)MacroDocument.FWMacroKeyCode.ScrollClick_Up)
                map = (byte)KBHook.VKCode.VK_MENUWHCLICK;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.Back_Down || fwmap == (byte)MacroDocument.FWMacroKeyCode.Back_Up)
                map = (byte)KBHook.VKCode.VK_MENUKEY3CLICK;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.Foward_Down || fwmap == (byte)MacroDocument.FWMacroKeyCode.Foward_Up)
                map = (byte)KBHook.VKCode.VK_MENUKEY4CLICK;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.ScrollDown)
                map = (byte)KBHook.VKCode.VK_MENUDOUBLECLICK;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.ScrollUp)
                map = (byte)KBHook.VKCode.VK_MENUDOUBLECLICK;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.LCtrlDown || fwmap == (byte)MacroDocument.FWMacroKeyCode.LCtrlUP)
                map = (byte)KBHook.VKCode.VK_LCONTROL;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.LShiftDown || fwmap == (byte)MacroDocument.FWMacroKeyCode.LShiftUP)
                map = (byte)KBHook.VKCode.VK_LSHIFT;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.LAltDown || fwmap == (byte)MacroDocument.FWMacroKeyCode.LAltUP)
                map = (byte)KBHook.VKCode.VK_LMENU;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.LWinDown || fwmap == (byte)MacroDocument.FWMacroKeyCode.LWinUP)
                map = (byte)KBHook.VKCode.VK_LWIN;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.RCtrlDown || fwmap == (byte)MacroDocument.FWMacroKeyCode.RCtrlUP)
                map = (byte)KBHook.VKCode.VK_RCONTROL;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.RShiftDown || fwmap == (byte)MacroDocument.FWMacroKeyCode.RShiftUP)
                map = (byte)KBHook.VKCode.VK_RSHIFT;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.RAltDown || fwmap == (byte)MacroDocument.FWMacroKeyCode.RAltUP)
                map = (byte)KBHook.VKCode.VK_RMENU;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.RWinDown || fwmap == (byte)MacroDocument.FWMacroKeyCode.RWinUP)
                map = (byte)KBHook.VKCode.VK_RWIN;
            else {
                fwmap = KBHook.FWCodeToVK(fwmap);
                // The converted value is narrowed to a byte.
                map = (byte)fwmap;
            }
            return map;
        }

        //KBhook 使用 （FW -> GetVritald
        public bool FwkeyTurnKBHook_IsKeyup(byte fwmap, byte mapj) {
            bool IsKeyup = false;

            if (fwmap == (byte)MacroDocument.FWMacroKeyCode.LeftClick_Down)
                IsKeyup = false;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.LeftClick_Up)
                IsKeyup = true;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.RightClick_Down)
                IsKeyup = false;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.RightClick_Up)
                IsKeyup = true;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.ScrollClick_Down)
                IsKeyup = false;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.ScrollClick_Up)
                IsKeyup = true;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.Back_Down)
                IsKeyup = false;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.Back_Up)
                IsKeyup = true;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.Foward_Down)
                IsKeyup = false;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.Foward_Up)
                IsKeyup = true;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.ScrollDown)
                IsKeyup = false;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.ScrollUp)
                IsKeyup = true;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.LCtrlDown)
                IsKeyup = false;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.LCtrlUP)
                IsKeyup = true;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.LShiftDown)
                IsKeyup = false;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.LShiftUP)
                IsKeyup = true;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.LAltDown)
                IsKeyup = false;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.LAltUP)
                IsKeyup = true;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.LWinDown)
                IsKeyup = false;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.LWinUP)
                IsKeyup = true;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.RCtrlDown)
                IsKeyup = false;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.RCtrlUP)
                IsKeyup = true;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.RShiftDown)
                IsKeyup = false;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.RShiftUP)
                IsKeyup = true;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.RAltDown)
                IsKeyup = false;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.RAltUP)
                IsKeyup = true;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.RWinDown)
                IsKeyup = false;
            else if (fwmap == (byte)MacroDocument.FWMacroKeyCode.RWinUP)
                IsKeyup = true;

            else if ((fwmap - 0x80) == mapj)
                IsKeyup = true;
            else if ((fwmap - 0x81) == mapj)
                IsKeyup = true;
            else
                IsKeyup = false;
            return IsKeyup;


        }

        //KBhook 使用 （KBhook -> FW
        public int KBHookTurnFwkey(byte map, bool IsKeyup) {
            int FwCode = 0;

            if (map == (byte)KBHook.VKCode.VK_MENUDOWN) {
                if (IsKeyup)
                    FwCode = (int)MacroDocument.FWMacroKeyCode.LeftClick_Up;
                else
                    FwCode = (int)MacroDocument.FWMacroKeyCode.LeftClick_Down;
            } else if (map == (byte)KBHook.VKCode.VK_MENURECLICK) {
                if (IsKeyup)
                    FwCode = (int)MacroDocument.FWMacroKeyCode.RightClick_Up;
                else
                    FwCode = (int)MacroDocument.FWMacroKeyCode.RightClick_Down;
            } else if (map == (byte)KBHook.VKCode.VK_MENUWHCLICK) {
                if (IsKeyup)
                    FwCode = (int)MacroDocument.FWMacroKeyCode.ScrollClick_Up;
                else
                    FwCode = (int)MacroDocument.FWMacroKeyCode.ScrollClick_Down;
            } else if (map == (byte)KBHook.VKCode.VK_MENUKEY3CLICK) {
                if (IsKeyup)
                    FwCode = (int)MacroDocument.FWMacroKeyCode.Back_Up;
                else
                    FwCode = (int)MacroDocument.FWMacroKeyCode.Back_Down;
            } else if (map == (byte)KBHook.VKCode.VK_MENUKEY4CLICK) {
                if (IsKeyup)
                    FwCode = (int)MacroDocument.FWMacroKeyCode.Foward_Up;
                else
                    FwCode = (int)MacroDocument.FWMacroKeyCode.Foward_Down;
            } else if (map == (byte)KBHook.VKCode.VK_MENUDOUBLECLICK) {
                // VK_MENUDOUBLECLICK comes back as ScrollUp when released and ScrollDown
                // otherwise, matching FwkeyTurnKBHook_IsKeyup.
                if (IsKeyup)
                    FwCode = (int)MacroDocument.FWMacroKeyCode.ScrollUp;
                else
                    FwCode = (int)MacroDocument.FWMacroKeyCode.ScrollDown;
            } else if (map == (byte)KBHook.VKCode.VK_LCONTROL) {
                if (IsKeyup)
                    FwCode = (int)MacroDocument.FWMacroKeyCode.LCtrlUP;
                else
                    FwCode = (int)MacroDocument.FWMacroKeyCode.LCtrlDown;
            } else if (map == (byte)KBHook.VKCode.VK_LSHIFT) {
                if (IsKeyup)
                    FwCode = (int)MacroDocument.FWMacroKeyCode.LShiftUP;
                else
                    FwCode = (int)MacroDocument.FWMacroKeyCode.LShiftDown;
            } else if (map == (byte)KBHook.VKCode.VK_LMENU) {
                if (IsKeyup)
                    FwCode = (int)MacroDocument.FWMacroKeyCode.LAltUP;
                else
                    FwCode = (int)MacroDocument.FWMacroKeyCode.LAltDown;
            } else if (map == (byte)KBHook.VKCode.VK_LWIN) {
                if (IsKeyup)
                    FwCode = (int)MacroDocument.FWMacroKeyCode.LWinUP;
                else
                    FwCode = (int)MacroDocument.FWMacroKeyCode.LWinDown;
            } else
                FwCode = KBHook.VKToFWCode(map);
            return FwCode;
        }

    }
}
