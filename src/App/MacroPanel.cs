/*
 * Provides the macro-editing panel with two tabs: a macro tab whose list box holds recorded key,
 * mouse-button and delay steps, and a text tab holding a multi-line text, each naming its file
 * through a FileManage and loading and saving it through a document object. Clicks go to
 * Btn_MouseClick or TextBtn_MouseClick, which add, delete, rename, copy, import or export files
 * and then re-evaluate which buttons are enabled; renames and deletions are carried into the mouse
 * profile's button assignments. MacroRecord turns hook messages sent to its window into steps
 * inserted into a list box, each preceded by a delay step unless delays are off, and keeps the
 * press and release of one key paired when steps are edited or deleted. MacroEditRec reuses a
 * one-event MacroRecord to capture a single replacement key, and InsertTool inserts steps or
 * delays into an existing macro, keeping a backup for cancelling. Most edits end by copying the
 * list into the macro document and saving it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using App.Popup;
using App.Struct;
using GARREVEX;
using GARREVEX.DLL;

namespace App
{
public class MacroPanel : Panel
{
private IContainer components = null;
/// <summary>
/// Step list of the macro tab, created in LoadSkin; the panel's MacroRecord, the InsertTool's
/// MacroRecord and the macro document all read and change this same list.
/// </summary>
private MacroListBox m_macroList;
private InsertTool insertTool;
public BitmapBtn m_BtnMacro = new BitmapBtn();
public BitmapBtn m_BtnText = new BitmapBtn();
public BitmapBtn m_BtnName = new BitmapBtn();
private BitmapBtn m_BtnSelName = new BitmapBtn();
private BitmapEdit m_BtnSelNameEdit = new BitmapEdit();
private BitmapBtn m_BtnAdd = new BitmapBtn();
private BitmapBtn m_BtnDel = new BitmapBtn();
private BitmapBtn m_BtnExt = new BitmapBtn();
/// <summary>
/// Indexed by MacroRecord.RecordDelayTypes (0 record, 1 default, 2 none); a click's array index is
/// cast straight to that enum.
/// </summary>
private BitmapBtn[] m_BtnDelayKind = { new BitmapBtn(), new BitmapBtn(), new BitmapBtn() };
private BitmapEdit m_BtnDelayEdit = new BitmapEdit();

private BitmapBtn m_BtnRecord = new BitmapBtn();
private BitmapBtn m_BtnEvtDel = new BitmapBtn();
private BitmapBtn m_BtnEvtEdit = new BitmapBtn();

private BitmapBtn m_BtnEvtInsert = new BitmapBtn();

private FileManage m_MacroManage;

/// <summary>
/// Offset of the insert tool's buttons and backdrop image inside the macro panel, passed to
/// InsertTool.LoadSkin.
/// </summary>
private Point m_insertPt = new Point(645, 24);

public BitmapBtn m_BtnTxtName = new BitmapBtn();

private BitmapBtn m_BtnSelTxtName = new BitmapBtn();

private BitmapEdit m_BtnSelTxtNameEdit = new BitmapEdit();

private BitmapBtn m_BtnTxtAdd = new BitmapBtn();

private BitmapBtn m_BtnTxtDel = new BitmapBtn();

private BitmapBtn m_BtnTxtExt = new BitmapBtn();

private BitmapEdit m_BtnTxtEdit = new BitmapEdit();

private BitmapBtn m_BtnTxtClear = new BitmapBtn();

/// <summary>
/// Both panels fill this control; SwitchTab shows exactly one of them.
/// </summary>
private CustomPanel m_PnlMacro = new CustomPanel();
private CustomPanel m_PnlTxt = new CustomPanel();


private FileManage m_TextManage;

private MacroDocument m_macroDoc = new MacroDocument();

private TextDocument m_textDoc = new TextDocument();

/// <summary>
/// Recorder for the macro tab; its full and step-edited callbacks save m_macroDoc.
/// </summary>
private MacroRecord m_macroRecord;

/// <summary>
/// Name button the shared drop-down list currently serves, so a pick is applied to the right tab;
/// null after an outside click closes the list.
/// </summary>
private BitmapBtn m_menuBtn;

/// <summary>
/// Called after a macro or text file is deleted: every assignment in the used profile's normal key
/// set that names it is reset to a default key. The profile is written only when something changed,
/// but the customize refresh is sent either way.
/// </summary>
public void CheckMacroExist(bool bIsText, String name)
{
	ModeData modeData = Main_Control.g_Setting.profileData.UsedMouseProfileManage.MouseProfileData;
	
	bool bChanged = false;
	bChanged |= SetMacroDelChange(modeData.mousenormalkeys, bIsText, name);
	
	// 値が変更された時のみ保存.
	if (bChanged) {
		modeData.Save();
	}
	
	// 該当ボタンの任意マクロ参照情報を、ノーマル反映して初期化.
	Main_Control.g_Setting.RefreshData( new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_CUSTOMIZE));
}

/// <summary>
/// Compares exact runtime types, so a subclass of TextKey or MacroKey is never matched, and names
/// with case-sensitive ordinal equality. Matching entries are replaced in the array itself, and the
/// return value tells the caller whether a save is needed.
/// </summary>
private bool SetMacroDelChange(BtnKey[] btnArr, bool bIsText, string name)
{
	bool bRefresh = false;// リフレッシュ.

	System.Type keyType = bIsText ? typeof(TextKey) : typeof(MacroKey);
	int num = btnArr.Length;
	for (int i = 0; i < num; i++) {
		BtnKey btnkey = btnArr[i];
		Type type = btnkey.GetType();
		if (type == keyType) {// タイプで判定.
			if (bIsText) {
				TextKey textKey = btnkey as TextKey;
				if (textKey.textName == name) {
					btnArr[i] = new DefaultKey();// 空にする.
					bRefresh = true;
				}
			} else {
				MacroKey macroKey = btnkey as MacroKey;
				if (macroKey.macroName == name) {
					btnArr[i] = new DefaultKey();// 空にする.
					bRefresh = true;
				}
			}
		}
	}

	return bRefresh;
}

/// <summary>
/// Same flow as CheckMacroExist for a rename; EndEdit calls it with the old name still on the name
/// button and the name RenameFile returned.
/// </summary>
private void CheckMacroRename(bool bIsText, String oldName, String newName)
{
	ModeData modeData = Main_Control.g_Setting.profileData.UsedMouseProfileManage.MouseProfileData;

	bool bChanged = false;
	bChanged |= SetMacroRenameChange(modeData.mousenormalkeys, bIsText, oldName, newName);

	// 値が変更された時のみ保存.
	if (bChanged) {
		modeData.Save();
	}

	// 該当ボタンの任意マクロ参照情報を、ノーマル反映して初期化.
	Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_CUSTOMIZE));
}
/// <summary>
/// Unlike deletion, matching keys are edited in place: only the name changes and the key object
/// stays in the array.
/// </summary>
private bool SetMacroRenameChange(BtnKey[] btnArr, bool bIsText, string oldName, string newName)
{
	bool bRefresh = false;// リフレッシュ.

	System.Type keyType = bIsText ? typeof(TextKey) : typeof(MacroKey);
	int num = btnArr.Length;
	for (int i = 0; i < num; i++)
	{
		BtnKey btnkey = btnArr[i];
		Type type = btnkey.GetType();
		if (type == keyType)
		{// タイプで判定.
			if (bIsText)
			{
				TextKey textKey = btnkey as TextKey;
				if (textKey.textName == oldName)
				{
					textKey.textName = newName;
					bRefresh = true;
				}
			}
			else
			{
				MacroKey macroKey = btnkey as MacroKey;
				if (macroKey.macroName == oldName)
				{
					macroKey.macroName = newName;
					bRefresh = true;
				}
			}
		}
	}

	return bRefresh;
}
protected override void Dispose(bool disposing)
{
	if (disposing && (components != null))
	{
		components.Dispose();
	}

	// スーパークラス破棄.
	base.Dispose(disposing);
}
#region コード
private void InitializeComponent()
{
	components = new Container();
}
#endregion
/// <summary>
/// Order matters here: LoadSkin must run first because it creates m_macroList, which the InsertTool
/// constructor receives, and the buttons whose positions InitMenu and the extension menu area read.
/// </summary>
public MacroPanel()
{
	
	this.DoubleBuffered = true;
	this.SetStyle(System.Windows.Forms.ControlStyles.SupportsTransparentBackColor, true);
	this.BackColor = Color.Transparent;
	InitializeComponent();

	LoadSkin();

	// 任意マクロ挿入ツール.
	insertTool = new InsertTool(m_macroList);
	insertTool.LoadSkin(m_PnlMacro, m_insertPt);
	// The insert tool reports record start and stop, save and cancel here, so the panel can save
	// the list and re-evaluate its own buttons.
	insertTool.callBackStatusChange = OnInsertStatusChange;

	// マクロのパネル.
	m_PnlMacro.Left = 0;
	m_PnlMacro.Top = 0;
	m_PnlMacro.Width = this.Width;
	m_PnlMacro.Height = this.Height;
	this.Controls.Add(m_PnlMacro);

	// テキストのパネル.
	m_PnlTxt.Left = 0;
	m_PnlTxt.Top = 0;
	m_PnlTxt.Width = this.Width;
	m_PnlTxt.Height = this.Height;
	this.Controls.Add(m_PnlTxt);

	// Painting the macro panel also draws the insert tool's backdrop image.
	m_PnlMacro.callbackPaint += insertTool.OnPaintColor;

	m_MacroManage = Main_Control.g_Setting.m_MacroManage;
	// When the manager creates a file it hands back the full path, which becomes the document's
	// target.
	m_MacroManage.OnCreateFile = OnCreateMacro;
	m_MacroManage.GetFiles();

	m_TextManage = Main_Control.g_Setting.m_TextManage;
	m_TextManage.OnCreateFile = OnCreateText;
	m_TextManage.GetFiles();

	InitMenu();

	// The extension menu opens just below the macro tab's extension button; the same menu serves
	// the text tab, and its Parent records which button opened it.
	Rectangle extMenuArea = new Rectangle(m_BtnExt.Left, m_BtnExt.Height + m_BtnExt.Top, m_BtnExt.Width, m_BtnExt.Height);
	m_extensionMenu = new ExtensionMenu();
	m_extensionMenu.InitMenu(this, extMenuArea);
	m_extensionMenu.Click += MenuExtension_Click;

	
	// Comes last because its button refresh reads insertTool, m_extensionMenu and the file lists;
	// outside clicks are then routed to ClickAutoEvent.
	SwitchTab(m_BtnMacro);

	// クリック時自動終了イベント
	Main_Control.ClickAutoEvent += new System.EventHandler(ClickAutoEvent);
}

private void OnCreateMacro(int iIndex, string name)
{
	m_macroDoc.FullFilePathName = name;
}


private void OnCreateText(int iIndex, string name)
{
	m_textDoc.FullFilePathName = name;
}

/// <summary>
/// m_menuBtn tells which tab opened the shared list; the chosen caption becomes the file name,
/// which RefreshMacro or RefreshText turns into a path and loads. With m_menuBtn null the list only
/// closes.
/// </summary>
private void MenuSelect_Click(Object sender, EventArgs e)
{
	ddmMenuSelect.Visible = false;

	if (m_menuBtn == m_BtnName) {
		string strName = ddmMenuSelect.SelectedItemCaption;
		m_BtnName.Text = strName;
		RefreshMacro();
		RefreshBtnStatus();
	} else if (m_menuBtn == m_BtnTxtName) {
		string strName = ddmMenuSelect.SelectedItemCaption;
		m_BtnTxtName.Text = strName;
		RefreshText();
		RefreshTxtBtnStatus();
	}
}

/// <summary>
/// The Parent set by the click that opened the menu decides the target: m_BtnExt means the macro
/// tab, anything else the text tab. Copy and Import switch the tab to the new file and call
/// SetCreateID on its freshly loaded document; an empty name from ImportFile means nothing was
/// imported and the view is left as is. Parent is cleared at the end so the next opening sets it
/// again.
/// </summary>
private void MenuExtension_Click(Object sender, EventArgs e)
{
	m_extensionMenu.Visible = false;

	if (m_extensionMenu.SelectedItemObj is ListItem) {
		ListItem listItem = m_extensionMenu.SelectedItemObj as ListItem;
		ExtensionMenu.MenuIndex menuIdx = (ExtensionMenu.MenuIndex)listItem.value;

		if (menuIdx == ExtensionMenu.MenuIndex.CopyMenu) {
			if (m_extensionMenu.Parent == m_BtnExt) {
				string strName = m_MacroManage.Copy(m_BtnName.Text);
				m_BtnName.Text = strName;
				RefreshMacro();
				m_macroDoc.SetCreateID();
			} else {
				string strName = m_TextManage.Copy(m_BtnTxtName.Text);
				m_BtnTxtName.Text = strName;
				RefreshText();
				m_textDoc.SetCreateID();
			}
		} else if (menuIdx == ExtensionMenu.MenuIndex.ImportMenu) {
			if (m_extensionMenu.Parent == m_BtnExt) {
				string strName = m_MacroManage.ImportFile();
				if (strName != "") {
					m_BtnName.Text = strName;
					RefreshMacro();
					m_macroDoc.SetCreateID();
				}
			} else {
				string strName = m_TextManage.ImportFile();
				if (strName != "") {
					m_BtnTxtName.Text = strName;
					RefreshText();
					m_textDoc.SetCreateID();
				}
			}
		} else if (menuIdx == ExtensionMenu.MenuIndex.ExportMenu) {
			if (m_extensionMenu.Parent == m_BtnExt) {
				m_MacroManage.ExportFile(m_BtnName.Text);
			} else {
				m_TextManage.ExportFile(m_BtnTxtName.Text);
			}
		}

	}

	m_extensionMenu.Parent = null;
}

/// <summary>
/// One drop-down list, placed under the macro name button and as wide as the name plus its arrow,
/// serves both tabs; ShowFileNameMenu moves it before each showing.
/// </summary>
private void InitMenu()
{
	Font font = new Font(this.Font.Name, 9, FontStyle.Regular);
	ddmMenuSelect = new DropDownMenu(new Rectangle(m_BtnName.Left + 2, m_BtnName.Top + m_BtnName.Height + 2, m_BtnName.Width + m_BtnSelName.Width, 100), Color.FromArgb(42, 42, 42), Color.FromArgb(125, 0, 0), font, 19, 10);

	ddmMenuSelect.Click += MenuSelect_Click;
}

private DropDownMenu ddmMenuSelect;

private ExtensionMenu m_extensionMenu;

/// <summary>
/// The file list is reread each time and the name already shown on m_menuBtn is left out, so num
/// counts only the names offered, which means m_menuBtn must be set first. Example: 20 files with
/// one of them shown gives 19 items and 17 visible rows; a single file that is the shown one gives
/// no items, and the list stays hidden.
/// </summary>
private void ShowFileNameMenu(Point pt, FileManage fileManage)
{
	Rectangle rect = new Rectangle(pt.X, pt.Y, 0, 0);
	// The point is in panel coordinates, while the drop-down is placed in screen coordinates.
	rect = RectangleToScreen(rect);

	ddmMenuSelect.Left = rect.Left;
	ddmMenuSelect.Top = rect.Top;

	fileManage.GetFiles();
	
	ddmMenuSelect.Items.Clear();
	
	int num = fileManage.fileList.Count;
	for (int i = 0; i < fileManage.fileList.Count; i++)
	{
		string name = (string)fileManage.fileList[i];
		if (name != m_menuBtn.Text)
		{
			ddmMenuSelect.Items.Add(name);
		}
		else
		{
			--num;
		}
	}

	if (num <= 17)
	{
		ddmMenuSelect.ShowItemCount = num;
	}
	else
	{
		ddmMenuSelect.ShowItemCount = 17;
	}

	if (ddmMenuSelect.Items.Count > 0)
	{
		ddmMenuSelect.Visible = true;
	}
	else
	{
		ddmMenuSelect.Visible = false;
	}
}
// 編集終了（メニュー選択、メニュー起動、最小化、閉じる).
private void ClickAutoEvent(System.Object sender, System.EventArgs e)
{
	// A press on an arrow leaves the list to that arrow's click, which toggles it.
	if (ddmMenuSelect.Visible && sender != m_BtnSelName && sender != m_BtnSelTxtName) {
		ddmMenuSelect.Visible = false;
		this.m_menuBtn = null;
	}

	// Outside clicks close both the name editors and the step editors, and a macro refresh is then
	// broadcast.
	EndEdit();
	m_macroRecord.EndEdit();

	// マクロ再描画.
	Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_MACRO));
}

/// <summary>
/// Enter in either name editor commits the rename, just as an outside click does.
/// </summary>
private void keyPressEventHandler(object sender, KeyPressEventArgs e)
{
	if (m_BtnSelNameEdit.txtEdit == sender || m_BtnSelTxtNameEdit.txtEdit == sender) {
		if (e.KeyChar == (char)Keys.Return) {
			EndEdit();
		}
	}
}
/// <summary>
/// Each editor is handled only while shown: it is hidden, the name button comes back, and a rename
/// runs only for a non-empty name that differs from the current one. References are updated with
/// the old name before m_BtnName.Text is overwritten; swapping these lines would search the profile
/// for the new name and miss every reference.
/// </summary>
private void EndEdit()
{
	// ボタン編集終了
	if (m_BtnSelNameEdit.Visible)
	{
		m_BtnSelNameEdit.Visible = false;
		m_BtnName.Visible = true;

		if (m_BtnSelNameEdit.txtEdit.Text.Length > 0 &&
			m_BtnSelNameEdit.txtEdit.Text != m_BtnName.Text)
		{
			string strName = m_MacroManage.RenameFile(m_BtnName.Text, m_BtnSelNameEdit.txtEdit.Text);
			CheckMacroRename(false, m_BtnName.Text, strName);
			m_BtnName.Text = strName;
			m_BtnSelNameEdit.txtEdit.Text = strName;

			// The new macro name is also passed on through Main_Control.hid; the text rename below
			// has no such call.
			Main_Control.hid.SetEditMacroName(strName);
			RefreshMacro();
		}
	}
	// テキスト名編集終了
	if (m_BtnSelTxtNameEdit.Visible)
	{
		m_BtnSelTxtNameEdit.Visible = false;
		m_BtnTxtName.Visible = true;

		if (m_BtnSelTxtNameEdit.txtEdit.Text.Length > 0 &&
			m_BtnSelTxtNameEdit.txtEdit.Text != m_BtnTxtName.Text)
		{
			string strName = m_TextManage.RenameFile(m_BtnTxtName.Text, m_BtnSelTxtNameEdit.txtEdit.Text);
			CheckMacroRename(true, m_BtnTxtName.Text, strName);
			m_BtnTxtName.Text = strName;
			m_BtnSelTxtNameEdit.txtEdit.Text = strName;
			RefreshText();
		}
	}
}

/// <summary>
/// Normal-state skin of each tab, reused as this control's background by SwitchTab.
/// </summary>
Bitmap m_bmpMacro;
Bitmap m_bmpText;

/// <summary>
/// Builds every button of both tabs from one ButtonInfo that is changed between groups: parent this
/// for the two tab buttons, m_PnlMacro for the macro controls, then text skins and m_PnlTxt for the
/// text controls. Each InitBtn reads the xmlNode, callback and parent set on btnInfo at that
/// moment, so the assignments before each group must stay ahead of it. The macro list box and its
/// recorder are created here, which the constructor relies on.
/// </summary>
private void LoadSkin()
{
	XmlDocument skinSet = Main_Control.g_Setting.xmlSkinSet;

	string strLang = Main_Control.g_Setting.CurrentLangFolder;
	m_bmpMacro = GARREVEX.PublicObj.GetImageFile("root/MACRO_MACRO/NORMAL", skinSet, strLang + "Skins\\");
	Bitmap bmpOver = GARREVEX.PublicObj.GetImageFile("root/MACRO_MACRO/OVER", skinSet, strLang + "Skins\\");
	Bitmap bmpDown = GARREVEX.PublicObj.GetImageFile("root/MACRO_MACRO/DOWN", skinSet, strLang + "Skins\\");
	Bitmap bmpDisable = GARREVEX.PublicObj.GetImageFile("root/MACRO_MACRO/DISABLE", skinSet, strLang + "Skins\\");
	GARREVEX.BitmapRegion.CreateControlRegion(this, m_bmpMacro);



	ButtonInfo btnInfo = new ButtonInfo(m_bmpMacro, bmpOver, bmpDown, bmpDisable, bmpDown, null);
	XmlDocument xmlBtnSet = Main_Control.g_Setting.xmlBtnSet;

	btnInfo.xmlNode = xmlBtnSet.SelectSingleNode("root/MACRO_MACRO");
	// 共通マウスクリックイベント.
	btnInfo.clickCallback = this.Btn_MouseClick;

	btnInfo.parent = this;
	m_BtnMacro.InitBtn(btnInfo, "BTN_MACRO");
	m_BtnText.InitBtn(btnInfo, "BTN_TEXT");

	btnInfo.parent = m_PnlMacro;
	m_BtnSelName.InitBtn(btnInfo, "BTN_SEL_NAME");
	m_BtnName.InitBtn(btnInfo, "BTN_NAME");
	// The editor uses the same BTN_NAME settings as the name button, so EditName can swap one for
	// the other in place.
	m_BtnSelNameEdit.InitBtn(btnInfo, "BTN_NAME");
	m_BtnSelNameEdit.Visible = false;
	m_BtnSelNameEdit.IsSelected = true;
	m_BtnSelNameEdit.IsFileName = true;
	m_BtnSelNameEdit.txtEdit.KeyPress += new KeyPressEventHandler(keyPressEventHandler);
	m_BtnAdd.InitBtn(btnInfo, "BTN_ADD");
	m_BtnDel.InitBtn(btnInfo, "BTN_DEL");
	m_BtnExt.InitBtn(btnInfo, "BTN_EXT");
	m_BtnDelayKind[0].InitBtn(btnInfo, "BTN_DELAY_REC");
	m_BtnDelayKind[1].InitBtn(btnInfo, "BTN_DELAY_DEF");
	m_BtnDelayKind[2].InitBtn(btnInfo, "BTN_DELAY_NO");
	m_BtnDelayEdit.InitBtn(btnInfo, "BTN_DELAY_EDIT");
	// Only digit keys get through, at most DELAY_MAX_LEN characters, which OnEditTextChanged
	// relies on when it converts the text.
	m_BtnDelayEdit.txtEdit.KeyPress += new KeyPressEventHandler(EditRestrict.NumberKeyPress);
	m_BtnDelayEdit.txtEdit.MaxLength = CommDefine.DELAY_MAX_LEN;
	m_BtnDelayEdit.SetMinToMaxNumber(CommDefine.MIN_DELAY_TIME, CommDefine.MAX_DELAY_TIME);
	
	m_BtnDelayEdit.txtEdit.TextAlign = HorizontalAlignment.Right;
	m_BtnDelayEdit.txtEdit.TextChanged += OnEditTextChanged;
	m_BtnRecord.InitBtn(btnInfo, "BTN_RECORD");
	m_BtnEvtDel.InitBtn(btnInfo, "BTN_EVENT_DEL");
	m_BtnEvtEdit.InitBtn(btnInfo, "BTN_EVENT_EDIT");

	m_BtnEvtInsert.InitBtn(btnInfo, "BTN_EVENT_INSERT");


	// The list's rectangle comes from the BTN_MACRO_LIST entry of the macro button settings.
	XmlNode node = btnInfo.xmlNode.SelectSingleNode("BTN_MACRO_LIST");
	Rectangle rect = BitmapBtn.StringToPos(node.InnerText);

	m_macroList = new MacroListBox(m_PnlMacro, rect);
	m_macroList.MouseDown += this.ClickAutoEvent;
	m_macroList.BmpKeyUp = GARREVEX.PublicObj.GetImageFile("root/MACRO_MACRO/KEY_UP", skinSet, strLang + "Skins\\");
	m_macroList.BmpKeyDown = GARREVEX.PublicObj.GetImageFile("root/MACRO_MACRO/KEY_DOWN", skinSet, strLang + "Skins\\");
	m_macroList.BmpTime = GARREVEX.PublicObj.GetImageFile("root/MACRO_MACRO/CLOCK", skinSet, strLang + "Skins\\");

	XmlDocument xmlString = Main_Control.g_Setting.xmlString;
	XmlNode node2 = xmlString.SelectSingleNode("root/MACRO/DELAY");
	m_macroList.StrDelay = node2.InnerText;

	// The panel's recorder fills m_macroList; OnEventFull saves when the event limit stops
	// recording, and OnEditEventComplete saves after each step edit.
	m_macroRecord = new MacroRecord(m_macroList);
	m_macroRecord.RecordBtn = m_BtnRecord;
	m_macroRecord.callbackEventFull = this.OnEventFull;
	m_macroRecord.callbackEventChanged = this.OnEditEventComplete;

	m_bmpText = GARREVEX.PublicObj.GetImageFile("root/MACRO_TEXT/NORMAL", skinSet, strLang + "Skins\\");
	bmpOver = GARREVEX.PublicObj.GetImageFile("root/MACRO_TEXT/OVER", skinSet, strLang + "Skins\\");
	bmpDown = GARREVEX.PublicObj.GetImageFile("root/MACRO_TEXT/DOWN", skinSet, strLang + "Skins\\");
	bmpDisable = GARREVEX.PublicObj.GetImageFile("root/MACRO_TEXT/DISABLE", skinSet, strLang + "Skins\\");
	GARREVEX.BitmapRegion.CreateControlRegion(this, m_bmpText);

	// Same ButtonInfo, now holding the text skins; each setting left from the macro group is
	// overwritten before the text buttons are built.
	btnInfo.SetBmp(m_bmpText, bmpOver, bmpDown, bmpDisable, bmpDown, null);
	btnInfo.xmlNode = xmlBtnSet.SelectSingleNode("root/MACRO_TEXT");
	// 共通マウスクリックイベント.
	btnInfo.clickCallback = this.TextBtn_MouseClick;
	btnInfo.parent = m_PnlTxt;
	m_BtnSelTxtName.InitBtn(btnInfo, "BTN_SEL_NAME");
	m_BtnTxtName.InitBtn(btnInfo, "BTN_NAME");
	m_BtnSelTxtNameEdit.InitBtn(btnInfo, "BTN_NAME");
	m_BtnSelTxtNameEdit.Visible = false;
	m_BtnSelTxtNameEdit.IsSelected = true;
	m_BtnSelTxtNameEdit.IsFileName = true;
	m_BtnSelTxtNameEdit.txtEdit.KeyPress += keyPressEventHandler;
	m_BtnTxtAdd.InitBtn(btnInfo, "BTN_ADD");
	m_BtnTxtDel.InitBtn(btnInfo, "BTN_DEL");
	m_BtnTxtExt.InitBtn(btnInfo, "BTN_EXT");


	m_BtnTxtEdit.InitBtn(btnInfo, "BTN_TXT_EDIT");
	m_BtnTxtEdit.txtEdit.TextChanged += OnEditTextChanged;
	m_BtnTxtEdit.txtEdit.Multiline = true;
	
	
	m_BtnTxtClear.InitBtn(btnInfo, "BTN_CLEAR");
}

/// <summary>
/// Called off the UI thread, it repeats itself on that thread through Invoke. Only MSG_ALL and
/// MSG_REFRESH_MACRO act: open name editors are closed and the visible tab's buttons re-evaluated,
/// with drawing suspended so the controls repaint once.
/// </summary>
public void PutAllSetting(object sender, EventArgs e)
{
	if (this.InvokeRequired) {
		Action<object, EventArgs> d = new Action<object, EventArgs>(PutAllSetting);
		this.Invoke(d, new object[] { sender, e });
	} else {

		if (e is SettingEvent) {
			DrawingControl.SuspendDrawing(this);
		
			ZalleRa setting = Main_Control.g_Setting;
			ModeData currentModeData = setting.currentModeData;
			SettingEvent se = e as SettingEvent;
			if (se.Msg == SettingEvent.MSG_LIST.MSG_ALL || se.Msg == SettingEvent.MSG_LIST.MSG_REFRESH_MACRO) {
				EndEdit();
				// m_BtnText selected means the text tab is showing.
				if (!m_BtnText.IsSelected) {
					RefreshBtnStatus();
				} else {
					RefreshTxtBtnStatus();
				}
			}

			DrawingControl.ResumeDrawing(this);
		}
	}
}


/// <summary>
/// Reached after MacroRecord has already set IsRecord to false because the list is full, so the
/// record button is shown unpressed to match before the list is saved.
/// </summary>
private void OnEventFull()
{
	m_BtnRecord.IsSelected = m_macroRecord.IsRecord;
	m_macroDoc.CopyFromListBox(m_macroList);
	m_macroDoc.Save();
	RefreshBtnStatus();
}

// 登録ボタン変更イベント.
private void OnEditEventComplete()
{
	// ファイル保存.
	m_macroDoc.CopyFromListBox(m_macroList);
	m_macroDoc.Save();
}

/// <summary>
/// Both edit boxes of the panel share this handler. An empty delay box leaves the default delay as
/// it was; the text box saves the text document on every change, each keystroke included.
/// RefreshBtnStatus and RefreshText also write these boxes, which runs this handler with the value
/// just loaded.
/// </summary>
private void OnEditTextChanged(object sender, EventArgs e)
{
	if (m_BtnDelayEdit.txtEdit == sender) {
		if (m_BtnDelayEdit.txtEdit.Text != string.Empty) {
			m_macroRecord.DefaultDelayTime = Convert.ToInt32(m_BtnDelayEdit.txtEdit.Text);
		}
	} else if (m_BtnTxtEdit.txtEdit == sender) {
		m_textDoc.InputText(m_BtnTxtEdit.txtEdit.Text);
		m_textDoc.Save();
	}
}

/// <summary>
/// Only InsertSave keeps the tool's changes; on cancel the tool has already restored the list. The
/// button refresh after each status lets the panel lock its controls while the tool is open or
/// recording.
/// </summary>
private void OnInsertStatusChange(InsertTool.InsertStatus insertStatus)
{
	if (insertStatus == InsertTool.InsertStatus.InsertSave) {
		m_macroDoc.CopyFromListBox(m_macroList);
		m_macroDoc.Save();
	}

	RefreshBtnStatus();
}


/// <summary>
/// Text-tab buttons; any open name editor is committed first. Unlike Btn_MouseClick no refresh is
/// broadcast at the end.
/// </summary>
private void TextBtn_MouseClick(Object sender, MouseEventArgs e)
{
	EndEdit();

	if (m_BtnTxtClear == sender) {
		m_BtnTxtEdit.txtEdit.Text = "";
	} else if (m_BtnSelTxtName == sender) {
		// The arrow toggles the list only when it already serves this tab; coming from the macro
		// tab it always reopens for the text tab.
		bool bShow = ddmMenuSelect.Visible;
		if (m_menuBtn == m_BtnTxtName)
		{
			bShow = !bShow;
		}
		else
		{
			bShow = true;
		}
		if (bShow)
		{
			m_menuBtn = m_BtnTxtName;
			Point pt = new Point(m_BtnTxtName.Left + 1, m_BtnTxtName.Top + m_BtnTxtName.Height);
			ShowFileNameMenu(pt, m_TextManage);
		}
		else
		{
			ddmMenuSelect.Visible = false;
		}

	}
	else if (m_BtnTxtName == sender)
	{
		EditName(m_BtnTxtName, m_BtnSelTxtNameEdit);
	}
	else if (m_BtnTxtAdd == sender)
	{
		// AddFiles returns the new file's name, and the editor opens on it at once so it can be
		// renamed.
		m_BtnTxtName.Text = m_TextManage.AddFiles();
		RefreshText();
		EditName(m_BtnTxtName, m_BtnSelTxtNameEdit);
		RefreshTxtBtnStatus();
	}
	else if (m_BtnTxtDel == sender)
	{
		string oldName = m_BtnTxtName.Text;
		if (oldName != "")
		{
			WarnPopDlg warnDlg = new WarnPopDlg("DELETE_WARN_DLG");
			if (warnDlg.ShowDialog(this) == DialogResult.OK)
			{
				 // DelFile returns the index of the name to show next, or -1 when no file is left,
				 // which leaves the tab blank.
				 int iNextIndex = m_TextManage.DelFile(oldName);
				 if (iNextIndex != -1) {
					 m_BtnTxtName.Text = m_TextManage.GetNameByIndex(iNextIndex);
				 } else {
					 m_BtnTxtName.Text = "";
				 }

				 CheckMacroExist(true, oldName);
				RefreshTxtBtnStatus();
				RefreshText();
			}
		}
	}
	else if (m_BtnTxtExt == sender)
	{
		// Parent marks the text tab as the menu's target for MenuExtension_Click.
		m_extensionMenu.Visible = !m_extensionMenu.Visible;
		if (m_extensionMenu.Visible)
		{
			m_extensionMenu.Parent = sender as Control;
		}
		else
		{
			m_extensionMenu.Parent = null;
		}
	}
}

/// <summary>
/// Macro-tab and tab-switch buttons. A click first commits any open name editor, acts, and ends
/// with a macro refresh. The name, add and step-edit branches return before that refresh; for the
/// first two this keeps the name editor they just opened, since PutAllSetting answers the refresh
/// with EndEdit.
/// </summary>
private void Btn_MouseClick(Object sender, MouseEventArgs e)
{
	EndEdit();

	if (m_BtnMacro == sender)
	{
		SwitchTab(m_BtnMacro);
	}
	else if (m_BtnText == sender)
	{
		SwitchTab(m_BtnText);
	}
	else if (m_BtnName == sender)
	{
		
		EditName(m_BtnName, m_BtnSelNameEdit);
		return;
	}
	else if (m_BtnSelName == sender)
	{
		bool bShow = ddmMenuSelect.Visible;
		if (m_menuBtn == m_BtnName)
		{
			bShow = !bShow;
		}
		else
		{
			bShow = true;
		}
		if (bShow)
		{
			m_menuBtn = m_BtnName;
			Point pt = new Point(m_BtnName.Left + 1, m_BtnName.Top + m_BtnName.Height);
			ShowFileNameMenu(pt, m_MacroManage);
		}
		else
		{
			ddmMenuSelect.Visible = false;
		}
	}
	else if (m_BtnAdd == sender)
	{
		m_BtnName.Text = m_MacroManage.AddFiles();
		RefreshMacro();
		EditName(m_BtnName, m_BtnSelNameEdit);
		
		RefreshBtnStatus();
		return;
	}
	else if (m_BtnDel == sender)
	{
		string oldName = m_BtnName.Text;
		if (oldName != "")
		{
			WarnPopDlg warnDlg = new WarnPopDlg("DELETE_WARN_DLG");
			if (warnDlg.ShowDialog(this) == DialogResult.OK)
            {
                int iNextIndex = m_MacroManage.DelFile(oldName);
                if (iNextIndex != -1)
                {
                    m_BtnName.Text = m_MacroManage.GetNameByIndex(iNextIndex);
                }
                else
                {
                    m_BtnName.Text = "";
                }

				CheckMacroExist(false, oldName);
                RefreshMacro();
			}
		}
	}
	else if (m_BtnExt == sender)
	{
		m_extensionMenu.Visible = !m_extensionMenu.Visible;
		if (m_extensionMenu.Visible)
		{
			m_extensionMenu.Parent = sender as Control;
		}
		else
		{
			m_extensionMenu.Parent = null;
		}
	}
	else if (m_BtnRecord == sender)
	{
		// The button's new state drives the recorder. Starting empties the list so the macro is
		// recorded afresh; stopping copies the list into the document and saves it.
		// RefreshBtnStatus runs in between and locks the other controls while recording.
		bool bIsRecord = !m_BtnRecord.IsSelected;
		m_BtnRecord.IsSelected = bIsRecord;
		m_macroRecord.IsRecord = bIsRecord;
		RefreshBtnStatus();
		if (bIsRecord)
		{
			m_macroRecord.ClearList();
		}
		else
		{
			m_macroDoc.CopyFromListBox(m_macroList);
			m_macroDoc.Save();
		}
	}
	else if (m_BtnEvtDel == sender)
	{
		// Removes the selected step together with its paired press or release and a delay right
		// after each.
		m_macroRecord.Delete();
		m_macroDoc.CopyFromListBox(m_macroList);
		m_macroDoc.Save();
	}
	else if (m_BtnEvtEdit == sender)
	{
		m_macroRecord.EditStep(m_macroList.SelectedIndex);
		return;
	}
	else if (m_BtnEvtInsert == sender)
    {
        // Showing the tool backs up the list, which its Cancel restores.
        insertTool.Visible = !insertTool.Visible;
    }
	else
	{
		// Any other button is checked against the three delay buttons; the index found becomes the
		// RecordDelayTypes value, so the array order must follow the enum.
		for (int i = 0; i < m_BtnDelayKind.GetLength(0); i++)
		{
			if (m_BtnDelayKind[i] == sender)
			{
				m_macroRecord.RecordDelayType = (MacroRecord.RecordDelayTypes)(i);
			}
		}
	}
	
	// マクロ再描画.
	Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_MACRO));
}

/// <summary>
/// Swaps the button for its editor at the same spot, preloaded with the current name and fully
/// selected for retyping; EndEdit reverses the swap.
/// </summary>
private void EditName(BitmapBtn targetBtn, BitmapEdit editBtn)
{
	editBtn.txtEdit.Text = targetBtn.Text;

	targetBtn.Visible = false;
	editBtn.Visible = true;
	editBtn.txtEdit.Focus();
	editBtn.txtEdit.SelectAll();
}

/// <summary>
/// Points the document at folder + shown name + extension and fills the list from that file.
/// </summary>
public void RefreshMacro()
{
	m_macroDoc.FullFilePathName = m_MacroManage.FilePath + m_BtnName.Text + m_MacroManage.FileExtension;
	m_macroDoc.OutputToListBox(m_macroList);
}

/// <summary>
/// Same as RefreshMacro for the text tab; the loaded text is written into the edit box.
/// </summary>
public void RefreshText()
{
	m_textDoc.FullFilePathName = m_TextManage.FilePath + m_BtnTxtName.Text + m_TextManage.FileExtension;
	m_BtnTxtEdit.txtEdit.Text = m_textDoc.OutputText();
}

/// <summary>
/// The arrow is disabled when there is nothing else to pick: no files, or exactly one file that is
/// already shown (&amp;&amp; binds before ||). Example: one file, shown, disables it; two files
/// enable it. Everything else needs a shown name. The extension menu is shared, so this also sets
/// it for the macro tab until RefreshBtnStatus runs.
/// </summary>
public void RefreshTxtBtnStatus()
{
	// ユーザ選択ボタン
	if (m_BtnTxtName.Text != "" && m_TextManage.fileList.Count == 1 || m_TextManage.fileList.Count <= 0)
	{
		m_BtnSelTxtName.IsDisabled = true;
	}
	else
	{
		m_BtnSelTxtName.IsDisabled = false;
	}
	// ユーザ名
	bool bDisable;
	bDisable = (m_BtnTxtName.Text == "");
	m_BtnTxtName.IsDisabled = bDisable;
	// ユーザ削除
	m_BtnTxtDel.IsDisabled = bDisable;
	// ユーザ情報変更
	m_BtnTxtEdit.IsDisabled = bDisable;
	// クリアボタン
	m_BtnTxtClear.IsDisabled = bDisable;
	// 拡張ボタン
	m_extensionMenu.IsDisabled = bDisable;

}

/// <summary>
/// While the insert tool is open or recording is on, the tab buttons, the extension button and the
/// editing controls are locked. The arrow follows the text-tab rule plus that lock. Add is
/// re-evaluated only when a name is shown; with no name it keeps its last state. The record button
/// is never disabled while pressed, so recording can always be stopped.
/// </summary>
public void RefreshBtnStatus()
{
	if (insertTool.Visible || m_BtnRecord.IsSelected)
	{
		m_BtnMacro.IsDisabled = true;
        m_BtnText.IsDisabled = true;
		m_BtnExt.IsDisabled = true;
	}
	else
	{
		m_BtnMacro.IsDisabled = false;
        m_BtnText.IsDisabled = false;
		m_BtnExt.IsDisabled = false;
	}

    // ユーザ選択ボタン
	if (insertTool.Visible || m_BtnRecord.IsSelected || (m_BtnName.Text != "" && m_MacroManage.fileList.Count == 1 || m_MacroManage.fileList.Count <= 0)) {
        m_BtnSelName.IsDisabled = true;
    } else {
        m_BtnSelName.IsDisabled = false;
    }
	bool bDisable;
	bDisable = (insertTool.Visible || m_BtnRecord.IsSelected || m_BtnName.Text == "");
	m_BtnName.IsDisabled = bDisable;
	if (m_BtnName.Text != "")
	{
		m_BtnAdd.IsDisabled = bDisable;
	}
	m_BtnDel.IsDisabled = bDisable;
	m_extensionMenu.IsDisabled = bDisable;
	for (int i = 0; i < m_BtnDelayKind.GetLength(0); i++)
	{
		m_BtnDelayKind[i].IsDisabled = bDisable;
	}
	// Exactly one delay button is shown pressed, the one matching the recorder's delay type.
	m_BtnDelayKind[(int)MacroRecord.RecordDelayTypes.RecordDelay].IsSelected =
	m_macroRecord.RecordDelayType == MacroRecord.RecordDelayTypes.RecordDelay;
	m_BtnDelayKind[(int)MacroRecord.RecordDelayTypes.DefaultDelay].IsSelected =
		m_macroRecord.RecordDelayType == MacroRecord.RecordDelayTypes.DefaultDelay;
	m_BtnDelayKind[(int)MacroRecord.RecordDelayTypes.NoDelay].IsSelected =
		m_macroRecord.RecordDelayType == MacroRecord.RecordDelayTypes.NoDelay;
	// Writing the text raises OnEditTextChanged, which stores the same value back.
	m_BtnDelayEdit.txtEdit.Text = m_macroRecord.DefaultDelayTime.ToString();
	m_BtnEvtEdit.IsDisabled = bDisable;
	m_BtnEvtDel.IsDisabled = bDisable;
	m_BtnEvtInsert.IsDisabled = bDisable;
	m_BtnDelayEdit.IsDisabled = bDisable;
	if (!m_BtnRecord.IsSelected)
	{
        m_BtnRecord.IsDisabled = bDisable;
	}
}

/// <summary>
/// タブの切り替え処理.
/// </summary>
/// <param name="btn"></param>
public void SwitchTab(BitmapBtn btn)
{
	// Only the chosen tab's button is selected and its panel shown, and the background switches to
	// that tab's skin.
	m_BtnMacro.IsSelected = (btn == m_BtnMacro);
	m_PnlMacro.Visible    = (btn == m_BtnMacro);

	m_BtnText.IsSelected  = (btn == m_BtnText);
	m_PnlTxt.Visible      = (btn == m_BtnText);

		this.BackgroundImage = (btn == m_BtnMacro) ? m_bmpMacro:m_bmpText;
		if (btn == m_BtnText)	
		{// テキストマクロ
			RefreshTxtBtnStatus();
		}
		else
		{// マクロマクロ
			RefreshBtnStatus();
		}

}

/// <summary>
/// Recorder for a list box of MacroStep items: while IsRecord is on, KBHook sends key and mouse
/// messages to WndProc, which turns them into steps inserted after the selection, each with a delay
/// step ahead of it unless delays are off. It also edits existing steps, a delay through an
/// in-place number box and a key through a MacroEditRec, and keeps the press and release of one key
/// paired on edit and delete. A step with map 0 is a delay; any other map is a key or button.
/// </summary>
public class MacroRecord : System.Windows.Forms.Panel
{

public BitmapBtn RecordBtn { get; set; }

private bool m_bRecord;
/// <summary>
/// When set, the next captured step goes before the selection instead of after it;
/// ProcessEventInsert clears it after that one step.
/// </summary>
public bool IsRecordBefore { get; set; }
public bool IsRecordMouseKeys { get; set; }
public bool IsRecordKeys { get; set; }
private System.Windows.Forms.ListBox m_macroList;

/// <summary>
/// Last keyboard step added, used to drop an identical key event that follows it; cleared when
/// recording starts. Mouse steps never update it.
/// </summary>
MacroStep lastStepKey;

/// <summary>
/// Time since the previous recorded event; ProcessDelayEvent turns it into a delay step and
/// restarts it.
/// </summary>
private Stopwatch stopWatch = new Stopwatch();
/// <summary>
/// Number of non-delay steps at which recording stops by itself; MacroEditRec lowers it to 1.
/// </summary>
private int maxEventNum = CommDefine.MAX_KEYBOARD_EVENTS;
private int defaultDelayTime = CommDefine.DEFAULT_DELAY_TIME;
public enum RecordDelayTypes
{
	RecordDelay = 0,
	DefaultDelay = 1,
	NoDelay = 2
};

public RecordDelayTypes RecordDelayType;


/// <summary>
/// Milliseconds per unit of wDelay; recorded times are divided by it.
/// </summary>
private int baseDelayTime = CommDefine.DELAY_BASE_TIME;

/// <summary>
/// Captures a replacement key for EditStep.
/// </summary>
private MacroEditRec m_editRec;
/// <summary>
/// Number box for a delay step's value; it lives inside the list box and is placed over the row
/// being edited.
/// </summary>
private TextBox m_eventEdit = new TextBox();
public delegate void CallbackEventFull();
public delegate void CallbackEventChanged();
public CallbackEventFull callbackEventFull;
public CallbackEventChanged callbackEventChanged;

public MacroRecord(System.Windows.Forms.ListBox listbox)
{
	IsRecordKeys = IsRecordMouseKeys = true;

	IsRecordBefore = false;

	m_macroList = listbox;

	m_eventEdit.AutoSize = false;
    m_eventEdit.Visible = false;
	m_eventEdit.KeyPress += EditRestrict.NumberKeyPress;
	m_eventEdit.KeyPress += keyPressEventHandler;
    m_eventEdit.MaxLength = CommDefine.DELAY_MAX_LEN;
    listbox.Controls.Add(m_eventEdit);

	// MacroEditRec builds its own MacroRecord over an EditListBox; creating no MacroEditRec for
	// that list keeps the construction from recursing without end.
	if (!(listbox is MacroEditRec.EditListBox)) {
		m_editRec = new MacroEditRec(listbox, this.EndEditKeyCode);
	}
	
}

/// <summary>
/// Enter commits the delay; 27 is the Escape character, which hides the box and keeps the old
/// value.
/// </summary>
private void keyPressEventHandler(object sender, KeyPressEventArgs e)
{
	if (m_eventEdit == sender) {
		if (e.KeyChar == (char)Keys.Return) {
			EndEditDelay();
		}
		if (e.KeyChar == 27) {
			m_eventEdit.Visible = false;
		}
	}
}

/// <summary>
/// Does nothing unless the number box is shown, so EndEdit can call it freely. The value goes into
/// the selected step, which EditStep selected when it opened the box; the list is then redrawn and
/// the owner saves through callbackEventChanged.
/// </summary>
private void EndEditDelay()
{
	if (m_eventEdit.Visible) {
		m_eventEdit.Visible = false;

		MacroStep macroStep = (MacroStep)(m_macroList.Items[m_macroList.SelectedIndex]);
		// MaxLength 5 and digits-only input keep this within Int32; an empty box keeps the delay.
		if (m_eventEdit.Text != string.Empty) {
			macroStep.wDelay = Convert.ToInt32(m_eventEdit.Text);
		}
		
		// マクロ再描画.
		Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_MACRO));

		if (callbackEventChanged != null) {
			callbackEventChanged();
		}
	}
}

public ListBox OwnerListBox
{
    get { return m_macroList; }
}

public int MaxEventNum
{
    get { return maxEventNum; }
    set { maxEventNum = value; }
}

public int DefaultDelayTime
{
    get { return defaultDelayTime; }
    set { defaultDelayTime = value; }
}
public int BaseDelayTime
{
	get { return baseDelayTime; }
	set { baseDelayTime = value; }
}
// 遅延かどうか
public bool IsDelay(int iIndex)
{
    MacroStep macroStep = (MacroStep)(m_macroList.Items[iIndex]);
	// map 0 marks a delay step; every other value is a key or button.
	if (macroStep.map != 0) {// 遅延ではない
		return false;
	} else {
		return true;
	}
}


/// <summary>
/// Out-of-range indexes are ignored, which covers -1 when nothing is selected. The row is scrolled
/// into view first because the editor is placed on its rectangle: iVisCount is how many whole rows
/// fit, e.g. 110 pixels at 22 per row gives 5. The editor starts 40 pixels in, where the step text
/// is drawn. A delay row opens the number box; any other row starts single-key capture, whose end
/// calls EndEditKeyCode.
/// </summary>
public void EditStep(int iIndex)
{
    if (iIndex < 0 || iIndex >= m_macroList.Items.Count)
    {
        return;
    }
    m_macroList.SelectedIndex = iIndex;
    int iVisCount = m_macroList.ClientSize.Height / m_macroList.ItemHeight;
    // 走査範囲外の場合は、逆スクロール（上へ）
    if (m_macroList.TopIndex > m_macroList.SelectedIndex || m_macroList.TopIndex + iVisCount <= m_macroList.SelectedIndex)
    {
        m_macroList.TopIndex = m_macroList.SelectedIndex;
    }

    Rectangle editRect = m_macroList.GetItemRectangle(iIndex);
	editRect.X = editRect.X + 40;
    m_eventEdit.Height = editRect.Height;
    m_eventEdit.Bounds = editRect;

    MacroStep macroStep = (MacroStep)(m_macroList.Items[iIndex]);
	if (IsDelay(iIndex)) {// 遅延.
		m_eventEdit.Text = macroStep.wDelay.ToString();
		m_eventEdit.Visible = true;
		m_eventEdit.Focus();
		m_eventEdit.SelectAll();
	} else {
		// Setting map puts the current key into the capture list; IsRecord then starts the hook
		// and shows the capture box over the row.
		m_editRec.map = macroStep.map;
		m_editRec.Bounds = editRect;
		m_editRec.IsRecord = true;
	}
}

/// <summary>
/// Applies the key captured by m_editRec to the selected step and its partner. 243 marks a step
/// with no press/release partner, the value 0xF3 that ProcessMSHookKey gives the wheel. Changing a
/// paired key to 243 removes its partner; changing it to another key renames the partner too.
/// Changing a 243 step to a paired key adds a clone in the opposite direction: before a release,
/// after a press, or after the press's trailing delay if it has one.
/// </summary>
private void EndEditKeyCode()
{


	int curIndex = m_macroList.SelectedIndex;
	MacroStep macroStep = null;



		int number = FindMatchStep(curIndex);
		if (number != -1)
		{
			macroStep = (MacroStep)(m_macroList.Items[number]);

			if (m_editRec.map == 243)
			{// 上下なしは削除.
				// Example: [A down, delay, A up] with row 2 set to 243 removes row 0 and its
				// delay, so iOffset is 2 and curIndex goes from 2 to 0.
				int iOffset = RemoveMacroStep(number);
				// 削除の場合は、しっかり選択インデックスを調整するかコントロールしないと選択インデックス外になっちゃうよ（汗）

				if (number < curIndex)
				{
					curIndex -= iOffset;
				}
			}
			else
			{
				macroStep.map = m_editRec.map;
			}
		}

		// Reread after a possible removal, so curIndex must already be corrected.
		macroStep = (MacroStep)(m_macroList.Items[curIndex]);
		if (macroStep.map == 243 && m_editRec.map != 243)
		{// 上下なしから上下ありに変更の場合は、別の上下なしを追加する.
			macroStep.map = m_editRec.map;

			MacroStep newStepKey = (MacroStep)macroStep.Clone();
			newStepKey.IsKeyUp = !macroStep.IsKeyUp;

			if (macroStep.IsKeyUp)
			{// 元が上げならば、真っ先頭に追加（下げが先に来る）
				m_macroList.Items.Insert(curIndex, newStepKey);
			}
			else
			{
				// A key-down that is the last item has no next step; the key-up goes at the end.
				MacroStep bindMacroStep = curIndex + 1 < m_macroList.Items.Count ? (MacroStep)m_macroList.Items[curIndex + 1] : null;
				if (bindMacroStep != null && bindMacroStep.map == 0)
				{// 次が遅延ならば、遅延の後に追加
					m_macroList.Items.Insert(curIndex + 2, newStepKey);
				}
				else
				{// 元が下げならば、次に追加
					m_macroList.Items.Insert(curIndex + 1, newStepKey);
				}
			}
		}
		else
		{// 上下なしの変更なので、しっかり上下なしにする（保険）
			// A same-kind change only replaces the map; for 243 the direction is taken from the
			// captured step.
			macroStep.map = m_editRec.map;
			if (m_editRec.map == 243)
			{
				macroStep.IsKeyUp = m_editRec.recStep.IsKeyUp;
			}
		}


	if (callbackEventChanged != null) {
		callbackEventChanged();
	}

	// The partner row changed in place; under Mono the panel's refresh does not reach the list.
	m_macroList.Refresh();
	// マクロ再描画.
	Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_MACRO));
}

/// <summary>
/// Closes both editors: a shown number box is committed, and running key capture is stopped and
/// hidden.
/// </summary>
public void EndEdit()
{
    EndEditDelay();
    if (m_editRec.IsRecord)
    {
        m_editRec.IsRecord = false;
    }
}
/// <summary>
/// The partner is removed first, since it is found from the selected step, then the selected step;
/// each removal also takes a delay right after it. Example: [A down, delay, A up, delay] with row 2
/// selected: row 0 and its delay go, curIndex drops by 2 to 0, then A up and its delay go, leaving
/// an empty list and SelectedIndex -1.
/// </summary>
public void Delete()
{
    if (m_macroList.SelectedIndex != -1)
    {
        int curIndex = m_macroList.SelectedIndex;
        int number = FindMatchStep(curIndex);
        if (number != -1)
        {
            int iOffset = RemoveMacroStep(number);
            // 削除の場合は、しっかり選択インデックスを調整するかコントロールしないと選択インデックス外になっちゃうよ（汗）
            if (number < curIndex)
            {
                curIndex -= iOffset;
                if (curIndex < 0)
                {
                    curIndex = 0;
                }
            }
        }
        RemoveMacroStep(curIndex);

        // インデックスのコントロール.
        if (m_macroList.Items.Count <= curIndex)
        {
            curIndex = m_macroList.Items.Count - 1;
        } else if (curIndex < 0) {
            curIndex = 0;
        }
        m_macroList.SelectedIndex = curIndex;
    }
}
// マッチングするキー情報を検索（遅延は対象外)
private int FindMatchStep(int iIndex) {
	// A press searches downward for a release and a release upward for a press, stopping at the
	// first step with the same map in the opposite direction; nesting is not counted. The result
	// is -1 for delays, 243 steps, or when no partner exists.
	int number = -1;
	MacroStep macroStep = (MacroStep)(m_macroList.Items[iIndex]);
	if (!IsDelay(iIndex) && macroStep.map != 243) {// 遅延又は上下自由以外.
		int iStep = macroStep.IsKeyUp ? -1 : 1;
		number = iIndex + iStep;
		while (true) {// 上下検索
			if (number < 0 || number >= m_macroList.Items.Count) {
				number = -1;
				break;
			}
			MacroStep macroStepT = (MacroStep)(m_macroList.Items[number]);
			if (macroStepT.map == macroStep.map && macroStepT.IsKeyUp == !macroStep.IsKeyUp) {
				break;
			}
			number += iStep;
		}
	}

	return number;
}
/// <summary>
/// Removes a step and, if the row that moves into its place is a delay, that delay too; returns 1
/// or 2 so callers can correct indexes above the removal.
/// </summary>
private int RemoveMacroStep(int iIndex)
{
	int iRet = 1;
    m_macroList.Items.RemoveAt(iIndex);
    if (m_macroList.Items.Count > iIndex)
    {
        MacroStep macroStep = (MacroStep)(m_macroList.Items[iIndex]);
        if (macroStep.map == 0)
        {
            m_macroList.Items.RemoveAt(iIndex);
	        iRet++;
        }
    }
	return iRet;
}

/// <summary>
/// Each assignment, on or off, passes KBHook a RecordEvent carrying this control's handle, which is
/// where the hook messages arrive. Starting clears the duplicate check and restarts the clock, so
/// the first delay is measured from the start of recording.
/// </summary>
public bool IsRecord
{
    get { return m_bRecord; }
    set
    {
        m_bRecord = value;

		GARREVEX.DLL.KBHook.RecordEvent recordEvent = new GARREVEX.DLL.KBHook.RecordEvent(GARREVEX.DLL.KBHook.RecordEvent.RECORD_SOURCE.MACRO_RECORD, this, m_bRecord, this.Handle);
        GARREVEX.DLL.KBHook.StartRecord(recordEvent);
        if (m_bRecord)
        {
            this.lastStepKey = null;
            stopWatch.Reset();
            stopWatch.Start();
        }
        else
        {
            stopWatch.Reset();
        }
    }
}

public void ClearList()
{
	m_macroList.Items.Clear();
}
/// <summary>
/// A capture list is emptied on every event, so it only ever holds the newest key. A full list
/// stops recording and notifies the owner before anything is added.
/// </summary>
private void ProcessKBHookKey(IntPtr wParam, IntPtr lParam)
{
	// The cast keeps only the low byte of wParam, the value stored in map.
	byte vkCode = (byte)(int)wParam;
	int state = (int)lParam;
	if (m_macroList is MacroEditRec.EditListBox) {
		ClearList();
	}

	if (IsFullEvent())
	{
		IsRecord = false;
		if (callbackEventFull != null)
		{
			callbackEventFull();// コールバック先で保存等を行う.
		}

		return;
	}

	MacroStep macroStep = new MacroStep();
	macroStep.InitValue();

	if ((state & 0x80) > 0 || (state & 0x81) > 0 || state == 0 || (state & 0x01) > 0)
	{
		macroStep.map = vkCode;
		// Only a state of exactly 0x80 or 0x81 counts as a release; the other accepted states are
		// presses.
		macroStep.IsKeyUp = (state == 0x80 || state == 0x81);
	}


	// 連続して同じものは追加しない。
	if (this.lastStepKey != null)
	{
		// A step with the same key and direction as the previous keyboard step is dropped.
		if (this.lastStepKey.map == macroStep.map &&
			this.lastStepKey.IsKeyUp == macroStep.IsKeyUp)
		{
			return;
		}
	}
	this.lastStepKey = macroStep;

	ProcessEventInsert(macroStep);
}

/// <summary>
/// Picks the row: the end of the list without a selection, else just after the selection, or at it
/// in before-mode. A delay at that row is stepped over, forward in after-mode and back one in
/// before-mode. The delay and the step are then inserted and the new step selected, so the next
/// event follows it. Example: [A down, delay, A up] with row 0 selected in after-mode: row 1 is a
/// delay, so insertion starts at row 2.
/// </summary>
private void ProcessEventInsert(MacroStep macroStep)
{
	int iPushSel = m_macroList.Items.Count;
	if (m_macroList.SelectedIndex != -1)
	{
		iPushSel = m_macroList.SelectedIndex + 1;
		if (IsRecordBefore)
		{
			iPushSel--;
		}

		if (iPushSel < m_macroList.Items.Count)
		{
			MacroStep stepKey = m_macroList.Items[iPushSel] as MacroStep;
			if (stepKey.map == 0)
			{
				// 遅延の場合は、更に一つ進める.(遅延が消えるから)
				if (IsRecordBefore)
				{
					// Before row 0 there is no step to go back to: the new step goes at the top.
					iPushSel = Math.Max(iPushSel - 1, 0);
				}
				else
				{
					iPushSel++;
				}
			}
		}
	}

	if (IsRecordBefore)
	{
		// Before-mode applies to the first step only; later steps follow the newly selected one.
		IsRecordBefore = false;
	}
	// The delay since the previous event goes before this step.
	iPushSel = ProcessDelayEvent(iPushSel);
	// 任意の位置に挿入.
	this.m_macroList.Items.Insert(iPushSel, macroStep);
	// The limit is checked after inserting, so reaching MaxEventNum stops recording at once and
	// leaves the selection unchanged; with a limit of 1 the single captured key ends the capture.
	if (IsFullEvent() == true)
	{
		IsRecord = false;
		if (callbackEventFull != null)
		{
			callbackEventFull();// コールバック先で保存等を行う.
		}

		return;
	}

	this.m_macroList.SelectedIndex = iPushSel;
}

/// <summary>
/// Inserts a delay step at iPushSel from the time since the last event. The return value is the
/// index for the key step, after the delay.
/// </summary>
private int ProcessDelayEvent(int iPushSel)
{
	if (RecordDelayType != MacroRecord.RecordDelayTypes.NoDelay)
	{
		MacroStep delayStep = new MacroStep();
		delayStep.InitValue();
		// Recorded time is capped at 32767 ms. Example: 1500 ms elapsed with a base of 10 ms gives
		// wDelay 150; Convert.ToInt32 rounds the milliseconds and the integer division then
		// truncates. DefaultDelay uses the box value as is; NoDelay inserts nothing and leaves the
		// clock running.
		TimeSpan tspDur = TimeSpan.FromMilliseconds(32767);
		if (tspDur >= this.stopWatch.Elapsed)
		{
			tspDur = this.stopWatch.Elapsed;
		}

		if (RecordDelayType == MacroRecord.RecordDelayTypes.RecordDelay)
		{
			delayStep.wDelay = Convert.ToInt32(tspDur.TotalMilliseconds) / baseDelayTime;
		}
		else if (RecordDelayType == MacroRecord.RecordDelayTypes.DefaultDelay)
		{
			delayStep.wDelay = defaultDelayTime;
		}
		this.m_macroList.Items.Insert(iPushSel, delayStep);
		iPushSel++;
		this.stopWatch.Reset();
		this.stopWatch.Start();
	}

	return iPushSel;
}
/// <summary>
/// Mouse counterpart of ProcessKBHookKey: wParam is the mouse message and lParam its data. Each
/// handled button gets a fixed map from 0xF0 to 0xF5 with its direction; a message not listed keeps
/// the step as InitValue left it, and the step is still inserted. No duplicate filtering is done
/// here.
/// </summary>
private void ProcessMSHookKey(IntPtr wParam, IntPtr lParam)
{
	int iMouseMsg = (int)wParam;
	int mousedata = (int)lParam;
	if (m_macroList is MacroEditRec.EditListBox)
	{
		ClearList();
	}
	if (IsFullEvent())
	{
		IsRecord = false;
		if (callbackEventFull != null)
		{
			callbackEventFull(); // コールバック先で保存等を行う.
		}
		return;
	}

	// 記録ボタンは対象外にする。
	if (RecordBtn != null)
	{
		Point p2;
        // Bounds are in the parent's coordinates, so the cursor is converted into that space.
        p2 = RecordBtn.Parent.PointToClient(Cursor.Position);
        Rectangle rect = RecordBtn.Bounds;
		if (rect.Contains(p2))
		{
			return;
		}
	}
	
	MacroStep macroStep = new MacroStep();
	macroStep.InitValue();

	switch (iMouseMsg)
	{
		case KBHook.WM_LBUTTONDOWN:
			macroStep.map = 0xF0;
			macroStep.IsKeyUp = false;
			break;
		case KBHook.WM_LBUTTONUP:
			macroStep.map = 0xF0;
			macroStep.IsKeyUp = true;
			break;
		case KBHook.WM_RBUTTONDOWN:
			macroStep.map = 0xF1;
			macroStep.IsKeyUp = false;
			break;
		case KBHook.WM_RBUTTONUP:
			macroStep.map = 0xF1;
			macroStep.IsKeyUp = true;
			break;
		case KBHook.WM_MBUTTONDOWN:
			macroStep.map = 0xF2;
			macroStep.IsKeyUp = false;
			break;
		case KBHook.WM_MBUTTONUP:
			macroStep.map = 0xF2;
			macroStep.IsKeyUp = true;
			break;
		case KBHook.WM_MOUSEWHEEL:
			macroStep.map = 0xF3;
			// lParam above 119 is stored as IsKeyUp true: 120 gives true, -120 gives false.
			macroStep.IsKeyUp = ((mousedata -= 119) > 0);
			break;
		case KBHook.WM_XBUTTONDOWN:
			if (mousedata == KBHook.XBUTTON1)
			{
				macroStep.map = 0xF4;
			}
			else
			{
				macroStep.map = 0xF5;
			}
			macroStep.IsKeyUp = false;
			break;
		case KBHook.WM_XBUTTONUP:
			if (mousedata == KBHook.XBUTTON1)
			{
				macroStep.map = 0xF4;
			}
			else
			{
				macroStep.map = 0xF5;
			}
			macroStep.IsKeyUp = true;
			break;
		default:
			break;
	}

	ProcessEventInsert(macroStep);
}
/// <summary>
/// Counts each item except delay steps, and any item that is not a MacroStep counts too; the list
/// is full at MaxEventNum or more.
/// </summary>
private bool IsFullEvent()
{
	int iCount = 0;
	foreach (object val in this.m_macroList.Items)
	{
		if (val is MacroStep)
		{
			MacroStep macroStep = val as MacroStep;
			if (macroStep.map != 0)
			{
				iCount++;
			}
		}
		else
		{
			iCount++;
		}
	}

	if (iCount >= MaxEventNum)
	{
		return true;
	}
	else
	{
		return false;
	}
}

/// <summary>
/// IsRecordKeys and IsRecordMouseKeys filter the two hook messages; every message still goes on to
/// the base handler.
/// </summary>
protected override void WndProc(ref Message m)
{
    if (m.Msg == KBHook.WM_KEYSTROKE && IsRecordKeys)
    {
        this.ProcessKBHookKey(m.WParam, m.LParam);
        
    } else if (m.Msg == KBHook.WM_MOUSESTROKE && IsRecordMouseKeys) {
		this.ProcessMSHookKey(m.WParam, m.LParam);
    }

    base.WndProc(ref m);
}
}

/// <summary>
/// Single-key capture: a hidden EditListBox with its own MacroRecord limited to one event and no
/// delay. Setting map fills it with the current key and IsRecord starts capture and shows it; when
/// the one event arrives the inner recorder stops itself and EndEditKeyCode hides the box and calls
/// back the owning MacroRecord.
/// </summary>
public class MacroEditRec
{
private EditListBox m_listKeyCodeEdit;
private MacroRecord m_macroRecord;
private MacroRecord.CallbackEventFull m_callbackEventFull;

public Color BackColor
{
	get { return m_listKeyCodeEdit.BackColor; }
	set { m_listKeyCodeEdit.BackColor = value; }
}

public Brush FontBrush
{
	get { return m_listKeyCodeEdit.FontBrush; }
	set { m_listKeyCodeEdit.FontBrush = value; }
}

public bool IsRecordKeys
{
	get { return m_macroRecord.IsRecordKeys; }
	set { m_macroRecord.IsRecordKeys = value; }
}

public bool IsRecordMouseKeys
{
	get { return m_macroRecord.IsRecordMouseKeys; }
	set { m_macroRecord.IsRecordMouseKeys = value; }
}

public bool IsAutoVis { get; set; }
public Rectangle Bounds
{
	get { return m_listKeyCodeEdit.Bounds; }
	set { m_listKeyCodeEdit.Bounds = value; }
}

/// <summary>
/// The getter reads row 0, so the list must hold a step; the setter empties the list and adds one
/// press step for the given key.
/// </summary>
public byte map
{
	get
	{
		MacroStep macroStep = m_listKeyCodeEdit.Items[0] as MacroStep;
            return macroStep.map;
	}
	set
	{
		m_macroRecord.ClearList();

		MacroStep macroStep = new MacroStep();
		macroStep.InitValue(false, value, 0);
		m_listKeyCodeEdit.Items.Add(macroStep);
	}
}

public MacroStep recStep
{
	get
	{
		MacroStep macroStep = m_listKeyCodeEdit.Items[0] as MacroStep;
		return macroStep;
	}
}

public MacroEditRec(Control parent, MacroRecord.CallbackEventFull callbackEventFull)
{
	m_callbackEventFull = callbackEventFull;
	m_listKeyCodeEdit = new EditListBox(parent);
	m_listKeyCodeEdit.Visible = false;
	m_macroRecord = new MacroRecord(m_listKeyCodeEdit);
	m_macroRecord.MaxEventNum = 1;
	// The one key it records takes no delay.
	m_macroRecord.RecordDelayType = MacroRecord.RecordDelayTypes.NoDelay;
	// Reaching the one allowed event triggers this callback, which ends the capture.
	m_macroRecord.callbackEventFull = EndEditKeyCode;

	IsAutoVis = true;

	IsRecordKeys = IsRecordMouseKeys = true;
}


public bool IsVisible
{
	get { return m_listKeyCodeEdit.Visible; }
	set { m_listKeyCodeEdit.Visible = value; }
}

/// <summary>
/// Reads back as visibility, which follows the recording state only while IsAutoVis is on.
/// </summary>
public bool IsRecord
{
	get
	{
		return m_listKeyCodeEdit.Visible;
	}
	set
	{
		m_macroRecord.IsRecord = value;
		if (IsAutoVis)
		{
			m_listKeyCodeEdit.Visible = value;
		}
	}
}

/// <summary>
/// Acts only while the box is visible, so a call after it has been hidden does nothing.
/// </summary>
private void EndEditKeyCode()
{
	if (m_listKeyCodeEdit.Visible)
	{
		if (IsAutoVis)
		{
			m_listKeyCodeEdit.Visible = false;
		}

		if (m_callbackEventFull != null)
		{
			m_callbackEventFull();
		}
	}
}

/// <summary>
/// Owner-drawn list that shows the captured key's name; delay steps draw nothing.
/// </summary>
public class EditListBox : ListBox
{
	public Brush FontBrush{get; set;}
	public EditListBox(Control AParent)
	{
		FontBrush = Brushes.Black;
		this.BackColor = Color.White;
		this.BorderStyle = BorderStyle.None;
		this.DrawMode = DrawMode.OwnerDrawFixed;
		this.Font = new Font(this.Font.Name, 9);
		this.ForeColor = Color.White;
		this.Margin = new Padding(0);
		this.ItemHeight = 22;
		this.DrawItem += this.listBox_DrawItem;
		this.AutoSize = false;
		AParent.Controls.Add(this);
	}

	private void listBox_DrawItem(Object sender, DrawItemEventArgs e)
	{
		ListBox lb = sender as ListBox;

		if (lb != null)
		{
			if (e.Index < 0)
			{
				return;
			}

			MacroStep macroStep = (MacroStep)(this.Items[e.Index]);
			if (macroStep.map != 0)
			{
			   string strKey = GARREVEX.DLL.KBHook.GetKeyName(macroStep.map);
				e.Graphics.DrawString(strKey, new Font("Consolas", 10), this.FontBrush, e.Bounds.X, e.Bounds.Y, StringFormat.GenericDefault);
			}
		}
	}

}
}

/// <summary>
/// Owner-drawn step list: a selected row gets a solid red background, key rows show the key name
/// with an up or down arrow image, and delay rows show seconds with a clock image.
/// </summary>
public class MacroListBox : ListBox
{
   public Bitmap BmpTime { get; set; }

   public Bitmap BmpKeyUp { get; set; }

   public Bitmap BmpKeyDown { get; set; }

   public string StrDelay { get; set; }

	private int baseDelayTime = CommDefine.DELAY_BASE_TIME;
	public int BaseDelayTime
	{
		get { return baseDelayTime; }
		set { baseDelayTime = value; }
	}
public MacroListBox(Control AParent, Rectangle AArea)
{
	this.BackColor = Color.FromArgb(42, 42, 42);
	this.BorderStyle = BorderStyle.None;
	this.DrawMode = DrawMode.OwnerDrawFixed;
	this.Font = new Font(this.Font.Name, 9);
	this.ForeColor = Color.White;
	this.Margin = new Padding(0);
	this.Left = AArea.Left;
	this.Top = AArea.Top;
	this.Width = AArea.Width;
	this.Height = AArea.Height;
	this.ItemHeight = 22;
	this.DrawItem += this.listBox_DrawItem;
	AParent.Controls.Add(this);
	// Default label; LoadSkin replaces it with the text from the strings file.
	StrDelay = " seconds delay";
}

private void listBox_DrawItem(Object sender, DrawItemEventArgs e)
{
    ListBox lb = sender as ListBox;

    if (lb != null)
    {
        if (e.Index < 0)
        {
	        return;
        } 

        if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
        {
	        e = new DrawItemEventArgs(e.Graphics,
		        e.Font,
		        e.Bounds,
		        e.Index,
		        e.State ^ DrawItemState.Selected,
		        e.ForeColor,
		        Color.Black);

		    e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(255, 0, 0)),new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height));
		}
		else
		{
			e.DrawBackground();
		}

		MacroStep macroStep = (MacroStep)(this.Items[e.Index]);
		if (macroStep.map != 0)
		{
			string strKey = GARREVEX.DLL.KBHook.GetKeyName(macroStep.map);
			e.Graphics.DrawString(strKey, new Font(this.Font.Name, 10), Brushes.White, e.Bounds.X + 40, e.Bounds.Y, StringFormat.GenericDefault);
            if (macroStep.IsKeyUp)
            {
                Rectangle imgRect = new Rectangle(e.Bounds.X + 15, e.Bounds.Y + 3, this.BmpKeyUp.Width, this.BmpKeyUp.Height);
                e.Graphics.DrawImage(this.BmpKeyUp, imgRect);
            }
            else
            {
                Rectangle imgRect = new Rectangle(e.Bounds.X + 15, e.Bounds.Y + 3, this.BmpKeyDown.Width, this.BmpKeyDown.Height);
                e.Graphics.DrawImage(this.BmpKeyDown, imgRect);
            }
		}
		else
		{
			// wDelay times the base gives milliseconds, shown in seconds: 150 at 10 ms shows 1.5
			// followed by StrDelay.
			string strKey = string.Format("{0}{1}", Convert.ToDouble(macroStep.wDelay * baseDelayTime) / 1000, StrDelay);
			e.Graphics.DrawString(strKey, new Font(this.Font.Name, 10), Brushes.White, e.Bounds.X + 40, e.Bounds.Y, StringFormat.GenericDefault);

            // The clock image is placed with the up arrow's size.
            Rectangle imgRect = new Rectangle(e.Bounds.X + 15, e.Bounds.Y + 3, this.BmpKeyUp.Width, this.BmpKeyUp.Height);
            e.Graphics.DrawImage(this.BmpTime, imgRect);
		}
    }
}

}



/// <summary>
/// Insert mode of the macro tab with four modes: a delay before or after a step, or recorded keys
/// before or after it. Key modes record straight into the panel's list through a second
/// MacroRecord; delay modes add the Duration value when Save is pressed. Showing the tool backs up
/// the list, Cancel or a mode change restores that backup, and status changes reach the panel
/// through callBackStatusChange.
/// </summary>
private class InsertTool
{
    public enum InsertType
    {
        DelayBefore = 0,
        DelayAfter = 1,
        KeystrokeBefore = 2,
        KeystrokeAfter = 3
    }

    public enum InsertStatus
    {
        InsertRecStart = 0,
		InsertRecStop = 1,
		InsertSave = 2,
		InsertCancel = 3

    }
	public delegate void CallBackStatusChange(InsertStatus insertStatus);
	public CallBackStatusChange callBackStatusChange;

    private BitmapBtn m_BtnSelInsert = new BitmapBtn();
    private Point m_locationPt = new Point(0, 0);
    private BitmapBtn m_BtnSave = new BitmapBtn();
    private BitmapBtn m_BtnCancel = new BitmapBtn();
    private BitmapEdit m_BtnDuration = new BitmapEdit();
    private BitmapBtn[] m_BtnDelayKind = { new BitmapBtn(), new BitmapBtn(), new BitmapBtn() };
    private BitmapEdit m_BtnDelayEdit = new BitmapEdit();

    private BitmapBtn m_BtnRecord = new BitmapBtn();


    private DropDownMenu ddmMenuSelect;

    private Bitmap m_delayBmp;
    private Bitmap m_Keybmp;

    private MacroRecord m_macroRecord;

    /// <summary>
    /// Starts in keystroke-after mode with a duration of 2 delay units.
    /// </summary>
    public InsertTool(ListBox listBox)
    {
        CurInsertType = InsertType.KeystrokeAfter;
        m_macroRecord = new MacroRecord(listBox);
        m_macroRecord.RecordBtn = m_BtnRecord;
        m_BtnDuration.txtEdit.Text = (2).ToString();

    }

    public InsertType CurInsertType { get; set; }

    /// <summary>
    /// Both button groups use locationPt as their offset: the delay-mode controls first, then the
    /// key-mode controls. The tool ends hidden, which sets each control's visibility through
    /// PutAllSetting, before the mode menu is built.
    /// </summary>
    public void LoadSkin(Control parent, Point locationPt)
    {
        XmlDocument skinSet = Main_Control.g_Setting.xmlSkinSet;
        string strLang = Main_Control.g_Setting.CurrentLangFolder;



        Bitmap bmp, bmpOver, bmpDown, bmpDisable;

        m_delayBmp = bmp = GARREVEX.PublicObj.GetImageFile("root/MACRO_INSERT_DELAY/NORMAL", skinSet, strLang + "Skins\\");
        bmpOver = GARREVEX.PublicObj.GetImageFile("root/MACRO_INSERT_DELAY/OVER", skinSet, strLang + "Skins\\");
        bmpDown = GARREVEX.PublicObj.GetImageFile("root/MACRO_INSERT_DELAY/DOWN", skinSet, strLang + "Skins\\");

        XmlDocument xmlBtnSet = Main_Control.g_Setting.xmlBtnSet;

        ButtonInfo btnInfo = new ButtonInfo(bmp, bmpOver, bmpDown, null, bmpDown, null);
        btnInfo.xmlNode = xmlBtnSet.SelectSingleNode("root/MACRO_INSERT_DELAY");
		btnInfo.clickCallback = this.Btn_MouseClick;
		btnInfo.parent = parent;
        btnInfo.offsetPos = locationPt;
        m_locationPt = locationPt;
        m_BtnSelInsert.InitBtn(btnInfo, "BTN_SEL_INSERT");
        m_BtnSave.InitBtn(btnInfo, "BTN_SAVE");
        m_BtnCancel.InitBtn(btnInfo, "BTN_CANCEL");
        m_BtnDuration.InitBtn(btnInfo, "BTN_DURATION");
        m_BtnDuration.txtEdit.KeyPress += EditRestrict.NumberKeyPress;
		m_BtnDuration.txtEdit.MaxLength = CommDefine.DELAY_MAX_LEN;
        m_BtnDuration.SetMinToMaxNumber(CommDefine.MIN_DELAY_TIME, CommDefine.MAX_DELAY_TIME);
		m_BtnDuration.txtEdit.TextAlign = HorizontalAlignment.Right;

        m_Keybmp = bmp = GARREVEX.PublicObj.GetImageFile("root/MACRO_INSERT_KEY/NORMAL", skinSet, strLang + "Skins\\");
        bmpOver = GARREVEX.PublicObj.GetImageFile("root/MACRO_INSERT_KEY/OVER", skinSet, strLang + "Skins\\");
        bmpDown = GARREVEX.PublicObj.GetImageFile("root/MACRO_INSERT_KEY/DOWN", skinSet, strLang + "Skins\\");
        bmpDisable = GARREVEX.PublicObj.GetImageFile("root/MACRO_INSERT_KEY/DISABLE", skinSet, strLang + "Skins\\");

        btnInfo = new ButtonInfo(bmp, bmpOver, bmpDown, bmpDisable, bmpDown, null);
        btnInfo.xmlNode = xmlBtnSet.SelectSingleNode("root/MACRO_INSERT_KEY");
        btnInfo.clickCallback = this.Btn_MouseClick;
        btnInfo.parent = parent;
        btnInfo.offsetPos = locationPt;
        m_locationPt = locationPt;

        m_BtnDelayKind[0].InitBtn(btnInfo, "BTN_DELAY_REC");
        m_BtnDelayKind[1].InitBtn(btnInfo, "BTN_DELAY_DEF");
        m_BtnDelayKind[2].InitBtn(btnInfo, "BTN_DELAY_NO");
        m_BtnDelayEdit.InitBtn(btnInfo, "BTN_DELAY_EDIT");
        m_BtnDelayEdit.txtEdit.MaxLength = CommDefine.DELAY_MAX_LEN;
		m_BtnDelayEdit.SetMinToMaxNumber(CommDefine.MIN_DELAY_TIME, CommDefine.MAX_DELAY_TIME);
		m_BtnDelayEdit.txtEdit.TextAlign = HorizontalAlignment.Right;
		m_BtnDelayEdit.txtEdit.TextChanged += OnEditTextChanged;
		m_BtnRecord.InitBtn(btnInfo, "BTN_RECORD");
		
        this.Visible = false;

        SetMenu();
	}

	private void SetMenu()
	{
		Font font = new Font(Control.DefaultFont.Name, 9, FontStyle.Regular);
		ddmMenuSelect = new DropDownMenu(new Rectangle(m_BtnSelInsert.Left + 2, m_BtnSelInsert.Top + m_BtnSelInsert.Height + 2, m_BtnSelInsert.Width- 4, 100), Color.FromArgb(42, 42, 42), Color.FromArgb(255, 0, 0), font, 19, 10);
		ddmMenuSelect.Click += this.MenuSelect_Click;
		// Outside clicks close the mode menu.
		Main_Control.ClickAutoEvent += new System.EventHandler(this.ClickAutoEvent);
	}

    private void ClickAutoEvent(System.Object sender, System.EventArgs e)
    {
        if (ddmMenuSelect.Visible)
        {
            ddmMenuSelect.Visible = false;
        }
    }

    /// <summary>
    /// The select, save and cancel buttons follow the value, and the mode controls follow through
    /// PutAllSetting, which checks m_BtnCancel.Visible. Showing takes a fresh backup of cloned
    /// steps from the list.
    /// </summary>
    public bool Visible
    {
		get { return m_BtnSelInsert.Visible; }
		set {
			m_BtnSelInsert.Visible = value;
			m_BtnSave.Visible = value;
			m_BtnCancel.Visible = value;
			if (value) {
				m_BackupStepList.Clear();
				foreach (object val in m_macroRecord.OwnerListBox.Items)
				{
					if (val is MacroStep)
					{
						MacroStep macroStep = (MacroStep)val;
						m_BackupStepList.Add(macroStep.Clone());
					}
				}

			}

			PutAllSetting();
		}
    }

	private List<MacroStep> m_BackupStepList = new List<MacroStep>();
	
	// 元マクロへ戻す.
	private void RestoreOldMacro()
	{

		// Compares the list with the backup step by step; any difference in count or content makes
		// the backup's step objects the list again.
		bool bRestore = true;
		if (m_macroRecord.OwnerListBox.Items.Count == m_BackupStepList.Count) {
			int iCount = 0;
			foreach (MacroStep val in m_macroRecord.OwnerListBox.Items) {
				if (!val.Compare(m_BackupStepList[iCount])) {
					bRestore = false;
					break;
				}
				iCount++;
			}
		} else {
			bRestore = false;
		}

		// 任意設定と記録中設定の変更があった場合のみ復帰する.
		if (!bRestore) {
			m_macroRecord.OwnerListBox.Items.Clear();
			foreach (MacroStep val in m_BackupStepList) {
				m_macroRecord.OwnerListBox.Items.Add(val);
			}

		}
	}

	/// <summary>
	/// Text that does not parse, an empty box for example, leaves the default delay unchanged.
	/// </summary>
	private void OnEditTextChanged(object sender, EventArgs e)
	{
		if (m_BtnDelayEdit.txtEdit== sender) {
			int delayTime;
			if (int.TryParse(m_BtnDelayEdit.txtEdit.Text, out delayTime)) {
				m_macroRecord.DefaultDelayTime = delayTime;
			}
		}
	}
	/// <summary>
	/// Invalidates the tool's backdrop area so OnPaintColor draws it again.
	/// </summary>
	public void ReDraw(Control control)
    {
        Rectangle rect = new Rectangle(m_locationPt.X, m_locationPt.Y, m_delayBmp.Width, m_delayBmp.Height);
        control.Invalidate(rect);
    }

    /// <summary>
    /// Runs from the macro panel's paint; draws the delay or key backdrop at the tool position, and
    /// nothing while hidden.
    /// </summary>
    public void OnPaintColor(System.Windows.Forms.PaintEventArgs e)
    {
        if (this.Visible)
        {

            Graphics graph = e.Graphics;
            bool bDelay = false;
            if (CurInsertType == InsertType.DelayAfter ||
                CurInsertType == InsertType.DelayBefore)
            {
                bDelay = true;
            }
            if (bDelay)
            {
                Rectangle imgRect = new Rectangle(m_locationPt.X, m_locationPt.Y, m_delayBmp.Width, m_delayBmp.Height);
                graph.DrawImage(m_delayBmp, imgRect);
            }
            else
            {
                Rectangle imgRect = new Rectangle(m_locationPt.X, m_locationPt.Y, m_Keybmp.Width, m_Keybmp.Height);
                graph.DrawImage(m_Keybmp, imgRect);
            }
        }
    }
    private void Btn_MouseClick(Object sender, MouseEventArgs e)
    {
        if (m_BtnSelInsert == sender)
        {
            ShowInsertMenu();
        }
		else if (m_BtnRecord == sender) {
			bool bIsRecord = !m_BtnRecord.IsSelected;
			m_BtnRecord.IsSelected = bIsRecord;
			// Only KeystrokeBefore places the first captured key before the selection; the flag
			// is set when recording starts and cleared when it stops.
			if (CurInsertType == InsertType.KeystrokeBefore) {
				m_macroRecord.IsRecordBefore = bIsRecord;
			}
			m_macroRecord.IsRecord = bIsRecord;
			RefreshBtnStatus();

			if (callBackStatusChange != null) {
				callBackStatusChange(bIsRecord ? InsertStatus.InsertRecStart : InsertStatus.InsertRecStop);
			}
		}
		else if (m_BtnSave == sender) {
			// The tool is hidden first, then the delay is added, and the panel saves the list on
			// InsertSave.
			Visible = !Visible;
			ProcessDelayInsert();

			if (callBackStatusChange != null) {
				callBackStatusChange(InsertStatus.InsertSave);
			}
		}
		else if (m_BtnCancel == sender) {
			// The backup is restored after hiding; the panel then only re-evaluates its buttons.
			Visible = !Visible;
			RestoreOldMacro();

			if (callBackStatusChange != null) {
				callBackStatusChange(InsertStatus.InsertCancel);
			}
		}
		else
		{
			for (int i = 0; i < m_BtnDelayKind.GetLength(0); i++)
			{
				if (m_BtnDelayKind[i] == sender)
				{
					// m_BtnDelayKind is in RecordDelayTypes order.
					m_macroRecord.RecordDelayType = (MacroRecord.RecordDelayTypes)(i);
					PutAllSetting();
				}
			}
		}
    }

    /// <summary>
    /// While recording, each control but the record button is locked, so mode, delay settings, save
    /// and cancel are unavailable until recording stops.
    /// </summary>
    private void RefreshBtnStatus()
    {
        // インサート
		bool bDisable;
		bDisable = (m_BtnRecord.IsSelected);
		m_BtnSave.IsDisabled = bDisable;
		m_BtnCancel.IsDisabled = bDisable;
		m_BtnDelayEdit.IsDisabled = bDisable;
		m_BtnSelInsert.IsDisabled = bDisable;
        foreach (BitmapBtn val in this.m_BtnDelayKind)
        {
            val.IsDisabled = bDisable;
        }
    }

    /// <summary>
    /// Adds Duration, in wDelay units, to a delay beside the target step or inserts a new delay
    /// there. The target is the selection, else the last row; a delay target just grows. DelayAfter
    /// uses the delay after the target key; DelayBefore steps back to the nearest earlier key and
    /// uses the delay after that. Example: [A down, delay 5, B down], B selected, Duration 2:
    /// DelayBefore finds A and makes 7; DelayAfter inserts a delay of 2 after B.
    /// </summary>
    private void ProcessDelayInsert()
    {
        if (CurInsertType != InsertType.DelayAfter &&
            CurInsertType != InsertType.DelayBefore)
        {
            return;
        }

        ListBox listBox = m_macroRecord.OwnerListBox;
        if (listBox.Items.Count <= 0)
        {// データなし
            return;
        }
        // 増減する秒.
        int addDelay;
        if (!int.TryParse(m_BtnDuration.txtEdit.Text, out addDelay))
        {// 空欄
            return;
        }
        // 対象となるキーストロークインデックス.
        int iKeyIndex = listBox.Items.Count - 1;
        // 選択しているキーストロークがある場合はそれを採用.
        if (listBox.SelectedIndex != -1)
        {
            iKeyIndex = listBox.SelectedIndex;
        }
        MacroStep selStep = listBox.Items[iKeyIndex] as MacroStep;
        if (selStep.map == 0)
        {// 再生位置が遅延自体の場合は、現在位置の遅延に足して終了する.
            selStep.wDelay += addDelay;
            listBox.Refresh();
            return;
        }

        int iBackupKeyIndex = iKeyIndex;
        if (iKeyIndex < 0)
        {
            iKeyIndex = 0;
        } else if (iKeyIndex >= listBox.Items.Count ) {
            iKeyIndex = listBox.Items.Count - 1;
        }

        bool bFind = false;
        // 遅延取得用の目安位置を確定させる（正確には、キーストロークが存在しない場合は遅延位置になるようにする）
        if (CurInsertType == InsertType.DelayAfter)
        {// 後ろに存在する遅延を探す。
            for (int i = iKeyIndex; false == bFind && i < listBox.Items.Count; i++)
            {
                selStep = listBox.Items[i] as MacroStep;
                if (selStep.map != 0)
                {
                    bFind = true;
                    iKeyIndex = i;
                    break;
                }
            }
        }
        else
        {// 前にある遅延を探す。
            iKeyIndex--;
            for (int i = iKeyIndex; false == bFind && i >= 0; i--)
            {
                selStep = listBox.Items[i] as MacroStep;
                if (selStep.map != 0)
                {
                    bFind = true;
                    iKeyIndex = i;
                    break;
                }
            }
        }

        // With no earlier key, DelayBefore falls back to the target itself, so the delay goes
        // after it.
        if (false == bFind)
        {// 該当処理なし.
            iKeyIndex = iBackupKeyIndex;
        }

        if (iKeyIndex + 1 < listBox.Items.Count)
        {
            MacroStep delayStep = listBox.Items[iKeyIndex + 1] as MacroStep;
            if (delayStep.map == 0)
            {// 遅延.
                delayStep.wDelay += addDelay;
                listBox.Refresh();
                return;
            }
        }

        // 新規遅延作成.
        MacroStep newDelayStep = new MacroStep();
        newDelayStep.InitValue();

        newDelayStep.wDelay = addDelay;
        listBox.Items.Insert(iKeyIndex + 1, newDelayStep);
    }

    /// <summary>
    /// A click while the menu is open closes it. Otherwise it lists the four modes under the
    /// button, with captions from the strings file and each item carrying its InsertType value, so
    /// ShowItemCount becomes 4.
    /// </summary>
    private void ShowInsertMenu()
    {
        if (ddmMenuSelect.Visible)
        {
            ddmMenuSelect.Visible = false;
            return;
        }

        Point locPoint = m_BtnSelInsert.Parent.PointToScreen(new Point(m_BtnSelInsert.Left, m_BtnSelInsert.Top));

        ddmMenuSelect.Left = locPoint.X + 2;
		ddmMenuSelect.Top = locPoint.Y + m_BtnSelInsert.Height;

        ddmMenuSelect.Items.Clear();

        XmlDocument xmlString = Main_Control.g_Setting.xmlString;
        XmlNode node = xmlString.SelectSingleNode("root/MACRO");

        XmlNode node2 = node.SelectSingleNode("DELAY_BEFORE");
        ddmMenuSelect.Items.Add(new ListItem(node2.InnerText, (int)InsertType.DelayBefore));

        node2 = node.SelectSingleNode("DELAY_AFTER");
        ddmMenuSelect.Items.Add(new ListItem(node2.InnerText, (int)InsertType.DelayAfter));
        node2 = node.SelectSingleNode("KEYSTROKE_BEFORE");
        ddmMenuSelect.Items.Add(new ListItem(node2.InnerText, (int)InsertType.KeystrokeBefore));
        node2 = node.SelectSingleNode("KEYSTROKE_AFTER");
        ddmMenuSelect.Items.Add(new ListItem(node2.InnerText, (int)InsertType.KeystrokeAfter));

        int num = ddmMenuSelect.Items.Count;

        if (num <= 17)
        {
            ddmMenuSelect.ShowItemCount = num;
        }
        else
        {
            ddmMenuSelect.ShowItemCount = 17;
        }

        if (ddmMenuSelect.Items.Count > 0)
        {
            ddmMenuSelect.Visible = true;
        }
        else
        {
            ddmMenuSelect.Visible = false;
        }
    }

    /// <summary>
    /// A mode change throws away whatever the previous mode did by restoring the backup, then
    /// reshapes the controls.
    /// </summary>
    private void MenuSelect_Click(Object sender, EventArgs e)
    {
        ddmMenuSelect.Visible = false;

        if (ddmMenuSelect.SelectedItemObj is ListItem)
        {
            ListItem listItem = ddmMenuSelect.SelectedItemObj as ListItem;
            CurInsertType = (InsertType)listItem.value;

			// 変更前に戻す。
			RestoreOldMacro();

			PutAllSetting();
        }
    }

    /// <summary>
    /// Duration is shown only in delay modes, and the delay type buttons, delay box and record
    /// button only in key modes; nothing shows while the tool is hidden. The mode button takes its
    /// caption from the strings entry for the current mode, and the backdrop area is invalidated so
    /// OnPaintColor draws the matching image.
    /// </summary>
    public void PutAllSetting()
    {
        bool bShow = (CurInsertType == InsertType.DelayAfter || CurInsertType == InsertType.DelayBefore);
        m_BtnDuration.Visible = (m_BtnCancel.Visible && bShow);
        bShow = (m_BtnCancel.Visible && !bShow);
        m_BtnDelayKind[(int)MacroRecord.RecordDelayTypes.RecordDelay].Visible = bShow;
        m_BtnDelayKind[(int)MacroRecord.RecordDelayTypes.DefaultDelay].Visible = bShow;
        m_BtnDelayKind[(int)MacroRecord.RecordDelayTypes.NoDelay].Visible = bShow;
        m_BtnDelayEdit.Visible = bShow;
        m_BtnRecord.Visible = bShow;

        m_BtnDelayKind[(int)MacroRecord.RecordDelayTypes.RecordDelay].IsSelected =
        m_macroRecord.RecordDelayType == MacroRecord.RecordDelayTypes.RecordDelay;
        m_BtnDelayKind[(int)MacroRecord.RecordDelayTypes.DefaultDelay].IsSelected =
            m_macroRecord.RecordDelayType == MacroRecord.RecordDelayTypes.DefaultDelay;
        m_BtnDelayKind[(int)MacroRecord.RecordDelayTypes.NoDelay].IsSelected =
            m_macroRecord.RecordDelayType == MacroRecord.RecordDelayTypes.NoDelay;
        // Keeps the box in step with the recorder; the write raises OnEditTextChanged with the
        // same value.
        m_BtnDelayEdit.txtEdit.Text = m_macroRecord.DefaultDelayTime.ToString();

		XmlDocument xmlString = Main_Control.g_Setting.xmlString;
		XmlNode node = xmlString.SelectSingleNode("root/MACRO");
		string str_insert;
		if (CurInsertType == InsertType.DelayBefore) {
			str_insert = "DELAY_BEFORE";
		} else if (CurInsertType == InsertType.DelayAfter) {
			str_insert = "DELAY_AFTER";
		} else if (CurInsertType == InsertType.KeystrokeBefore) {
			str_insert = "KEYSTROKE_BEFORE";
		} else {
			str_insert = "KEYSTROKE_AFTER"; 
		}
		XmlNode node2 = node.SelectSingleNode(str_insert);
		m_BtnSelInsert.Text = node2.InnerText;


        Rectangle rect = new Rectangle(m_locationPt.X, m_locationPt.Y, m_delayBmp.Width, m_delayBmp.Height);
        m_BtnCancel.Parent.Invalidate(rect);
    }

}
}
}
