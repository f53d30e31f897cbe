using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using App.Popup;
using App.Struct;
using GARREVEX;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The Macro tab as Main_Control builds it. Recorded input is posted to the recorder's window as
    /// the hook stand-in posts it (the user32 stand-in's PostMessage); each change is checked in the
    /// saved macro or text file.
    /// </summary>
    [Collection("app")]
    public class MacroTests
    {
        private readonly AppFixture app;

        [DllImport("user32.dll")]
        private static extern int PostMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        private const int KEY = 0x040A, MOUSE = 0x1401;

        public MacroTests(AppFixture app)
        {
            this.app = app;
        }

        private static void Raise(Control c, string method, EventArgs e)
        {
            c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null)
                .Invoke(c, new object[] { e });
        }

        private static void Click(Control c)
        {
            Raise(c, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
        }

        /// <summary>A whole click: the press Main_Control hooks on every button, then the release.</summary>
        private static void Press(Control c)
        {
            Raise(c, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
            Click(c);
        }

        private static void Enter(TextBox box, string text)
        {
            box.Text = text;
            Raise(box, "OnKeyPress", new KeyPressEventArgs('\r'));
        }

        private static T F<T>(object o, string name)
        {
            return AppFixture.Field<T>(o, name);
        }

        private static void Choose(DropDownMenu menu, Func<object, bool> item)
        {
            ListBox list = F<ListBox>(menu, "Menu");
            list.SelectedItem = list.Items.Cast<object>().First(item);
            Raise(list, "OnClick", EventArgs.Empty);
        }

        private static void Post(IntPtr h, int msg, int wParam, int lParam)
        {
            Assert.NotEqual(0, PostMessage(h, (uint)msg, (IntPtr)wParam, (IntPtr)lParam));
        }

        private MacroPanel Open(bool text)
        {
            return app.Ui(() =>
            {
                Click(app.Hid.m_MainUI.m_MacroBtn);
                MacroPanel pnl = app.Hid.m_MainUI.pnlMacro;
                Click(text ? pnl.m_BtnText : pnl.m_BtnMacro);
                return pnl;
            });
        }

        private void Close()
        {
            app.Ui(() => Click(F<BitmapBtn>(app.Hid.m_MainUI, "m_CustomizeBtn")));
        }

        /// <summary>Adds a file with Add and names it as the user types it into the name box.</summary>
        private string Add(MacroPanel pnl, bool text, string name)
        {
            return app.Ui(() =>
            {
                Click(F<BitmapBtn>(pnl, text ? "m_BtnTxtAdd" : "m_BtnAdd"));
                Enter(F<BitmapEdit>(pnl, text ? "m_BtnSelTxtNameEdit" : "m_BtnSelNameEdit").txtEdit, name);
                return text ? pnl.m_BtnTxtName.Text : pnl.m_BtnName.Text;
            });
        }

        private static string PathOf(FileManage files, string name)
        {
            return files.FilePath + name + files.FileExtension;
        }

        /// <summary>The saved steps of the shown macro: "65v" key down, "65^" key up, "d12" a delay.</summary>
        private List<string> Steps(MacroPanel pnl)
        {
            return app.Ui(() =>
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(File.ReadAllText(PathOf(Main_Control.g_Setting.m_MacroManage, pnl.m_BtnName.Text)));
                return doc.SelectNodes("Macro/Action").Cast<XmlElement>().Select(a => a.GetAttribute("KeyCode") == "0"
                    ? "d" + a.GetAttribute("Delay")
                    : a.GetAttribute("KeyCode") + (a.GetAttribute("IsKeyUp") == "True" ? "^" : "v")).ToList();
            });
        }

        private string Content(string name)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(File.ReadAllText(PathOf(Main_Control.g_Setting.m_TextManage, name)));
            return doc.SelectSingleNode("TextMacro/Content").InnerText;
        }

        /// <summary>Deletes the shown file with the button, confirmed in WarnPopDlg, and waits until the
        /// click has run to its end.</summary>
        private void Delete(MacroPanel pnl, string button, string file)
        {
            app.Hid.BeginInvoke(new Action(() => Click(F<BitmapBtn>(pnl, button))));
            WarnPopDlg dlg = null;
            AppFixture.WaitFor(() => (dlg = app.Ui(() => Application.OpenForms.OfType<WarnPopDlg>().FirstOrDefault())) != null);
            app.Ui(() => Click((BitmapBtn)typeof(ProfEnable).GetField("m_BtnSave", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dlg)));
            AppFixture.WaitFor(() => !File.Exists(file));
            app.Ui(() => { });
        }

        private bool Locked()
        {
            return app.Ui(() => F<BitmapBtn[]>(app.Hid.m_MainUI, "m_BtnTab").All(b => b.IsDisabled));
        }

        /// <summary>Chooses a delay mode (0 recorded, 1 default, 2 none), starts recording, posts each
        /// event once the one before it is in the list, and stops.</summary>
        private void Record(MacroPanel pnl, int mode, int defaultDelay, int waitFirst, params int[][] events)
        {
            MacroPanel.MacroRecord rec = app.Ui(() => F<MacroPanel.MacroRecord>(pnl, "m_macroRecord"));
            ListBox list = app.Ui(() => F<MacroPanel.MacroListBox>(pnl, "m_macroList"));
            BitmapBtn record = app.Ui(() => F<BitmapBtn>(pnl, "m_BtnRecord"));
            IntPtr h = app.Ui(() =>
            {
                Click(F<BitmapBtn[]>(pnl, "m_BtnDelayKind")[mode]);
                F<BitmapEdit>(pnl, "m_BtnDelayEdit").txtEdit.Text = defaultDelay.ToString();
                Cursor.Position = new System.Drawing.Point(0, 0);
                Click(record);
                return rec.Handle;
            });
            Assert.True(Locked());
            Thread.Sleep(waitFirst);
            foreach (int[] ev in events)
            {
                int keys = app.Ui(() => list.Items.Cast<MacroStep>().Count(s => s.map != 0));
                Post(h, ev[0], ev[1], ev[2]);
                AppFixture.WaitFor(() => app.Ui(() => list.Items.Cast<MacroStep>().Count(s => s.map != 0)) > keys);
                if (ev.Length > 3)
                    Thread.Sleep(ev[3]);
            }
            app.Ui(() => Click(record));
            Assert.False(Locked());
        }

        [Fact]
        public void LibraryAddsRenamesCopiesChoosesAndDeletesMacrosAndTheBoundButtonsFollow()
        {
            ModeData mode = Main_Control.g_Setting.profileData.UsedMouseProfileManage.MouseProfileData;
            BtnKey old = mode.mousenormalkeys[9];
            FileManage files = Main_Control.g_Setting.m_MacroManage;
            MacroPanel pnl = Open(false);
            try
            {
                string added = Add(pnl, false, "Lib");
                Assert.True(File.Exists(PathOf(files, added)));
                MacroKey bound = new MacroKey();
                bound.macroName = added;
                mode.mousenormalkeys[9] = bound;

                app.Ui(() =>
                {
                    Click(pnl.m_BtnName);
                    Enter(F<BitmapEdit>(pnl, "m_BtnSelNameEdit").txtEdit, "Renamed");
                });
                string renamed = app.Ui(() => pnl.m_BtnName.Text);
                Assert.StartsWith("Renamed", renamed);
                Assert.True(File.Exists(PathOf(files, renamed)));
                Assert.False(File.Exists(PathOf(files, added)));
                Assert.Equal(renamed, ((MacroKey)mode.mousenormalkeys[9]).macroName);
                Assert.Contains("<MacroName>" + renamed + "</MacroName>", File.ReadAllText(mode.FullFilePathName));
                Assert.Equal(renamed, F<string>(app.Hid, "m_editMacroName"));

                Record(pnl, 2, 2, 0, new[] { KEY, 0x41, 0 }, new[] { KEY, 0x41, 0x80 });
                app.Ui(() =>
                {
                    Click(F<BitmapBtn>(pnl, "m_BtnExt"));
                    Choose(F<DropDownMenu>(F<ExtensionMenu>(pnl, "m_extensionMenu"), "ddmMenuSelect"),
                        i => ((ListItem)i).value == (int)ExtensionMenu.MenuIndex.CopyMenu);
                });
                string copy = app.Ui(() => pnl.m_BtnName.Text);
                Assert.Equal(renamed + "(1)", copy);
                Assert.Equal(new[] { "65v", "65^" }, Steps(pnl));

                // The arrow opens the name list and its next click closes it again.
                DropDownMenu names = app.Ui(() => F<DropDownMenu>(pnl, "ddmMenuSelect"));
                BitmapBtn arrow = app.Ui(() => F<BitmapBtn>(pnl, "m_BtnSelName"));
                app.Ui(() => Press(arrow));
                Assert.True(app.Ui(() => names.Visible));
                app.Ui(() => Press(arrow));
                Assert.False(app.Ui(() => names.Visible));

                Delete(pnl, "m_BtnDel", PathOf(files, copy));
                app.Ui(() =>
                {
                    if (pnl.m_BtnName.Text != renamed)
                    {
                        Press(arrow);
                        Choose(names, i => (string)i == renamed);
                    }
                });
                Assert.Equal(renamed, app.Ui(() => pnl.m_BtnName.Text));
                Assert.Equal(new[] { "65v", "65^" }, app.Ui(() => F<MacroPanel.MacroListBox>(pnl, "m_macroList").Items.Cast<MacroStep>()
                    .Select(s => s.map + (s.IsKeyUp ? "^" : "v")).ToArray()));

                Delete(pnl, "m_BtnDel", PathOf(files, renamed));
                Assert.IsType<DefaultKey>(mode.mousenormalkeys[9]);
                Assert.DoesNotContain("<MacroName>" + renamed + "</MacroName>", File.ReadAllText(mode.FullFilePathName));
            }
            finally
            {
                mode.mousenormalkeys[9] = old;
                mode.Save();
                Close();
            }
        }

        [Fact]
        public void RecordingTakesPostedKeysAndMouseInEachDelayModeAndStopsAtTheLimit()
        {
            MacroPanel pnl = Open(false);
            try
            {
                Add(pnl, false, "Rec");

                // Recorded: each delay is the time since the event before, placed before its step, so
                // the short hold of A sits between A down and A up.
                Record(pnl, 0, 2, 600, new[] { KEY, 0x41, 0, 200 }, new[] { KEY, 0x41, 0x80 },
                    new[] { MOUSE, 0x201, 0 }, new[] { MOUSE, 0x202, 0 });
                List<string> steps = Steps(pnl);
                Assert.Equal(new[] { "65v", "65^", "240v", "240^" }, steps.Where((s, i) => i % 2 == 1));
                int[] delays = steps.Where((s, i) => i % 2 == 0).Select(s => int.Parse(s.Substring(1))).ToArray();
                Assert.Equal(4, delays.Length);
                Assert.InRange(delays[0], 55, 200);
                Assert.InRange(delays[1], 18, 55);

                Record(pnl, 1, 7, 0, new[] { KEY, 0x41, 0 }, new[] { KEY, 0x41, 0x80 },
                    new[] { MOUSE, 0x204, 0 }, new[] { MOUSE, 0x205, 0 });
                Assert.Equal(new[] { "d7", "65v", "d7", "65^", "d7", "241v", "d7", "241^" }, Steps(pnl));

                Record(pnl, 2, 7, 0, new[] { KEY, 0xA2, 1 }, new[] { KEY, 0xA2, 0x81 },
                    new[] { MOUSE, 0x20B, 1 }, new[] { MOUSE, 0x20C, 1 }, new[] { MOUSE, 0x20A, 120 }, new[] { MOUSE, 0x20A, -120 });
                Assert.Equal(new[] { "162v", "162^", "244v", "244^", "243^", "243v" }, Steps(pnl));

                // 64 key events fill a macro: recording stops by itself and the macro is saved.
                BitmapBtn record = app.Ui(() => F<BitmapBtn>(pnl, "m_BtnRecord"));
                IntPtr h = app.Ui(() =>
                {
                    Click(record);
                    return F<MacroPanel.MacroRecord>(pnl, "m_macroRecord").Handle;
                });
                for (int i = 0; i < 35; i++)
                {
                    Post(h, KEY, 0x30 + i % 10, 0);
                    Post(h, KEY, 0x30 + i % 10, 0x80);
                }
                AppFixture.WaitFor(() => !app.Ui(() => record.IsSelected));
                Assert.False(Locked());
                Thread.Sleep(300);
                Assert.Equal(64, Steps(pnl).Count);
            }
            finally
            {
                Close();
            }
        }

        [Fact]
        public void EditingAStepSetsADelayInPlaceOrRecordsANewKeyForItAndItsPartnerAndDeleteTakesBoth()
        {
            MacroPanel pnl = Open(false);
            try
            {
                Add(pnl, false, "Edit");
                List<int[]> events = new List<int[]>();
                for (int k = 0x41; k < 0x46; k++)
                {
                    events.Add(new[] { KEY, k, 0 });
                    events.Add(new[] { KEY, k, 0x80 });
                }
                Record(pnl, 1, 3, 0, events.ToArray());
                Assert.Equal(20, Steps(pnl).Count);

                MacroPanel.MacroRecord rec = app.Ui(() => F<MacroPanel.MacroRecord>(pnl, "m_macroRecord"));
                ListBox list = app.Ui(() => F<MacroPanel.MacroListBox>(pnl, "m_macroList"));
                BitmapBtn edit = app.Ui(() => F<BitmapBtn>(pnl, "m_BtnEvtEdit"));

                // The delay on the first row below the visible ones: the list scrolls to it.
                int hidden = app.Ui(() => list.ClientSize.Height / list.ItemHeight);
                Assert.NotEqual(0, app.Ui(() =>
                {
                    list.SelectedIndex = hidden;
                    list.TopIndex = 0;
                    Click(edit);
                    return list.TopIndex;
                }));
                app.Ui(() => Enter(F<TextBox>(rec, "m_eventEdit"), "50"));
                Assert.Equal("d50", Steps(pnl)[hidden]);
                // An emptied delay box keeps the delay.
                app.Ui(() =>
                {
                    Click(edit);
                    Enter(F<TextBox>(rec, "m_eventEdit"), "");
                });
                Assert.Equal("d50", Steps(pnl)[hidden]);

                // A down gets a new key by recording one: A up becomes the same key.
                MacroPanel.MacroRecord keyRec = app.Ui(() => F<MacroPanel.MacroRecord>(F<MacroPanel.MacroEditRec>(rec, "m_editRec"), "m_macroRecord"));
                IntPtr h = app.Ui(() =>
                {
                    list.SelectedIndex = 1;
                    Click(edit);
                    return keyRec.Handle;
                });
                Post(h, KEY, 0x5A, 0);
                AppFixture.WaitFor(() => app.Ui(() => ((MacroStep)list.Items[1]).map) == 0x5A);
                Assert.Equal(new[] { "d3", "90v", "d3", "90^", "d3", "66v" }, Steps(pnl).Take(6));

                // Deleting B down takes B up, each with the delay after it.
                app.Ui(() =>
                {
                    list.SelectedIndex = 5;
                    Click(F<BitmapBtn>(pnl, "m_BtnEvtDel"));
                });
                Assert.Equal(new[] { "d3", "90v", "d3", "90^", "d3", "67v", "d3", "67^", "d3" }, Steps(pnl).Take(9));
                Assert.Equal(16, Steps(pnl).Count);

                // A wheel step last in the list becomes a key: its key up goes after it.
                Record(pnl, 2, 2, 0, new[] { KEY, 0x41, 0 }, new[] { KEY, 0x41, 0x80 }, new[] { MOUSE, 0x20A, -120 });
                h = app.Ui(() =>
                {
                    list.SelectedIndex = 2;
                    Click(edit);
                    return keyRec.Handle;
                });
                Post(h, KEY, 0x5A, 0);
                AppFixture.WaitFor(() => app.Ui(() => ((MacroStep)list.Items[2]).map) == 0x5A);
                Assert.Equal(new[] { "65v", "65^", "90v", "90^" }, Steps(pnl));
            }
            finally
            {
                Close();
            }
        }

        [Fact]
        public void InsertAddsKeystrokesAndDelaysBeforeOrAfterTheSelectedStepAndCancelRestores()
        {
            MacroPanel pnl = Open(false);
            try
            {
                Add(pnl, false, "Ins");
                Record(pnl, 2, 2, 0, new[] { KEY, 0x41, 0 }, new[] { KEY, 0x41, 0x80 }, new[] { KEY, 0x42, 0 }, new[] { KEY, 0x42, 0x80 });

                object tool = app.Ui(() => F<object>(pnl, "insertTool"));
                ListBox list = app.Ui(() => F<MacroPanel.MacroListBox>(pnl, "m_macroList"));
                BitmapBtn record = app.Ui(() => F<BitmapBtn>(tool, "m_BtnRecord"));
                IntPtr h = app.Ui(() => F<MacroPanel.MacroRecord>(tool, "m_macroRecord").Handle);
                Action<int, int> open = (sel, type) => app.Ui(() =>
                {
                    list.SelectedIndex = sel;
                    Click(F<BitmapBtn>(pnl, "m_BtnEvtInsert"));
                    Click(F<BitmapBtn>(tool, "m_BtnSelInsert"));
                    Choose(F<DropDownMenu>(tool, "ddmMenuSelect"), i => ((ListItem)i).value == type);
                });
                Action<int> typeKey = vk =>
                {
                    app.Ui(() =>
                    {
                        Click(F<BitmapBtn[]>(tool, "m_BtnDelayKind")[2]);
                        Cursor.Position = new System.Drawing.Point(0, 0);
                        Click(record);
                    });
                    int count = app.Ui(() => list.Items.Count);
                    Post(h, KEY, vk, 0);
                    Post(h, KEY, vk, 0x80);
                    AppFixture.WaitFor(() => app.Ui(() => list.Items.Count) == count + 2);
                    app.Ui(() => Click(record));
                };

                // Keystroke before B down.
                open(2, 2);
                typeKey(0x43);
                app.Ui(() => Click(F<BitmapBtn>(tool, "m_BtnSave")));
                Assert.Equal(new[] { "65v", "65^", "67v", "67^", "66v", "66^" }, Steps(pnl));

                // With the Duration box emptied no delay is added.
                open(0, 1);
                app.Ui(() =>
                {
                    F<BitmapEdit>(tool, "m_BtnDuration").txtEdit.Text = "";
                    Click(F<BitmapBtn>(tool, "m_BtnSave"));
                });
                Assert.Equal(new[] { "65v", "65^", "67v", "67^", "66v", "66^" }, Steps(pnl));

                // A delay of 25 after A down.
                open(0, 1);
                app.Ui(() =>
                {
                    F<BitmapEdit>(tool, "m_BtnDuration").txtEdit.Text = "25";
                    Click(F<BitmapBtn>(tool, "m_BtnSave"));
                });
                Assert.Equal(new[] { "65v", "d25", "65^", "67v", "67^", "66v", "66^" }, Steps(pnl));

                // A keystroke after C up, then Cancel: list and file stay as they were.
                open(4, 3);
                typeKey(0x44);
                Assert.Equal(9, app.Ui(() => list.Items.Count));
                Assert.Equal(new[] { "67^", "68v", "68^" }, app.Ui(() => list.Items.Cast<MacroStep>().Skip(4).Take(3)
                    .Select(s => s.map + (s.IsKeyUp ? "^" : "v")).ToArray()));
                app.Ui(() => Click(F<BitmapBtn>(tool, "m_BtnCancel")));
                Assert.Equal(7, app.Ui(() => list.Items.Count));
                Assert.Equal(new[] { "65v", "d25", "65^", "67v", "67^", "66v", "66^" }, Steps(pnl));
                Assert.False(app.Ui(() => F<BitmapBtn>(pnl, "m_BtnRecord").IsDisabled));

                // A keystroke before row 0 of a recording that starts with its delay goes to the top.
                Record(pnl, 1, 3, 0, new[] { KEY, 0x41, 0 }, new[] { KEY, 0x41, 0x80 });
                open(0, 2);
                typeKey(0x43);
                app.Ui(() => Click(F<BitmapBtn>(tool, "m_BtnSave")));
                Assert.Equal("67v", Steps(pnl)[0]);
                Assert.Equal(6, Steps(pnl).Count);
            }
            finally
            {
                Close();
            }
        }

        [Fact]
        public void TextsAreAddedTypedRenamedCopiedChosenClearedAndDeleted()
        {
            ModeData mode = Main_Control.g_Setting.profileData.UsedMouseProfileManage.MouseProfileData;
            BtnKey old = mode.mousenormalkeys[9];
            FileManage files = Main_Control.g_Setting.m_TextManage;
            MacroPanel pnl = Open(true);
            try
            {
                string added = Add(pnl, true, "Greeting");
                TextBox box = app.Ui(() => F<BitmapEdit>(pnl, "m_BtnTxtEdit").txtEdit);
                app.Ui(() => box.Text = "Hello there");
                Assert.Equal("Hello there", Content(added));
                TextKey bound = new TextKey();
                bound.textName = added;
                mode.mousenormalkeys[9] = bound;

                app.Ui(() =>
                {
                    Click(pnl.m_BtnTxtName);
                    Enter(F<BitmapEdit>(pnl, "m_BtnSelTxtNameEdit").txtEdit, "Hi");
                });
                string renamed = app.Ui(() => pnl.m_BtnTxtName.Text);
                Assert.StartsWith("Hi", renamed);
                Assert.False(File.Exists(PathOf(files, added)));
                Assert.Equal("Hello there", Content(renamed));
                Assert.Equal(renamed, ((TextKey)mode.mousenormalkeys[9]).textName);

                app.Ui(() =>
                {
                    Click(F<BitmapBtn>(pnl, "m_BtnTxtExt"));
                    Choose(F<DropDownMenu>(F<ExtensionMenu>(pnl, "m_extensionMenu"), "ddmMenuSelect"),
                        i => ((ListItem)i).value == (int)ExtensionMenu.MenuIndex.CopyMenu);
                });
                string copy = app.Ui(() => pnl.m_BtnTxtName.Text);
                Assert.Equal(renamed + "(1)", copy);
                Assert.Equal("Hello there", Content(copy));

                app.Ui(() => Click(F<BitmapBtn>(pnl, "m_BtnTxtClear")));
                Assert.Equal("", Content(copy));
                Assert.Equal("", app.Ui(() => box.Text));

                BitmapBtn arrow = app.Ui(() => F<BitmapBtn>(pnl, "m_BtnSelTxtName"));
                DropDownMenu names = app.Ui(() => F<DropDownMenu>(pnl, "ddmMenuSelect"));
                app.Ui(() => Press(arrow));
                Assert.True(app.Ui(() => names.Visible));
                app.Ui(() => Press(arrow));
                Assert.False(app.Ui(() => names.Visible));
                app.Ui(() =>
                {
                    Press(arrow);
                    Choose(names, i => (string)i == renamed);
                });
                Assert.Equal("Hello there", app.Ui(() => box.Text));

                Delete(pnl, "m_BtnTxtDel", PathOf(files, renamed));
                Assert.IsType<DefaultKey>(mode.mousenormalkeys[9]);
                Assert.True(File.Exists(PathOf(files, copy)));
            }
            finally
            {
                mode.mousenormalkeys[9] = old;
                mode.Save();
                Close();
            }
        }
    }
}
