/*
 * An XmlDocument that holds one text macro, either as the document root or, when SubNameInMode is
 * set, as a TextMacro element named by its NAME attribute under Mode/TextMacros. Assigning
 * FullFilePathName loads the file if it exists, or builds a fresh macro element. GetRoot and
 * GetMacroRoot find the parent and the macro element for the current mode, and the other methods
 * work through them. Creating a macro stamps an ID and saves at once; the text lives in a Content
 * child.
 */
using System;
using System.IO;
using System.Xml;

namespace App.Struct
{
    //// <summary>
    /// 텍스트 문서에 관한 관리 
    /// </summary>
    class TextDocument : XmlDocument
    {
        //// <summary>
        /// 문서 XML Tab명
        /// </summary>
        public const string DocTab = "TextMacro";
        //// <summary>
        /// 문서의 길이
        /// </summary>         
        public int textlength;
        /// <summary>
        /// Empty means the macro is the document's own root element; a value picks one named macro
        /// inside Mode/TextMacros.
        /// </summary>
        public string SubNameInMode = "";
        private string fullFilePathName;	//// 전체 경로명   

        //// <summary>
        /// 문서의 전체 경로명에 대한 파라메타
        /// </summary>
        public string FullFilePathName
        {
            get
            {
                return fullFilePathName;
            }
            set
            {
                fullFilePathName = value;
                // For a missing file, Create builds a new macro, and SetCreateID saves it at this
                // path.
                if (File.Exists(fullFilePathName) == true)
                    Load(fullFilePathName);
                else
                    Create();
            }
        }

        //// <summary>
        /// XML 문서 생성
        /// </summary>
        public void Create()
        {
            XmlElement docRoot;
            // Without a sub-name the whole document is cleared, declaration included; with one,
            // only the matching macro element is removed and other content stays.
            if (string.IsNullOrEmpty(this.SubNameInMode) == true)
                RemoveAll();
            else
            {
                docRoot = GetMacroRoot();
                if (docRoot != null)
                    GetRoot().RemoveChild(docRoot);
            }

            docRoot = GetMacroRoot();
            if (docRoot == null)
            {
                XmlNode docRootPare = GetRoot();

                docRoot = CreateElement(DocTab);
                docRootPare.AppendChild(docRoot);
                // Only a macro at document level gets a declaration, because a declaration may
                // appear only at the top of a document.
                if (docRootPare is XmlDocument)
                {
                    XmlDeclaration xmldecl = CreateXmlDeclaration("1.0", "UTF-8", "yes");
                    InsertBefore(xmldecl, docRoot);
                }
                if (string.IsNullOrEmpty(this.SubNameInMode) != true)
                    docRoot.SetAttribute("NAME", this.SubNameInMode);
                // Runs before any content is added, so the saved file holds an empty macro with an
                // ID.
                SetCreateID();
            }
            else
                docRoot.RemoveAll();
        }

        //// <summary>
        /// 텍스트 문서의 Root 노드 가져오기 
        /// </summary>
        public XmlNode GetRoot()
        {
            XmlNode docRootPare;
            if (string.IsNullOrEmpty(this.SubNameInMode) == true)
                docRootPare = this;
            else
            {
                // Sub-mode needs a top-level Mode element; TextMacros is created under it on first
                // use, which changes the document in memory.
                XmlNode node = SelectSingleNode("Mode");
                docRootPare = node.SelectSingleNode("TextMacros");
                if (docRootPare == null)
                {
                    XmlElement element = CreateElement("TextMacros");
                    node.AppendChild(element);
                    docRootPare = element;
                }
            }
            return docRootPare;
        }

        //// <summary>
        /// 텍스트 문서의 Text 매크로 노드 가져오기 
        /// </summary>
        public XmlElement GetMacroRoot()
        {
            //// Text 노드를 얻어온다
            XmlElement docRoot = null;
            XmlNode docRootPare = GetRoot();
            if (string.IsNullOrEmpty(this.SubNameInMode) == true)
                docRoot = (XmlElement)docRootPare.SelectSingleNode(DocTab);
            else
            {
                XmlNodeList nodeList = docRootPare.SelectNodes(DocTab);
                foreach (XmlElement xe in nodeList)
                {
                    // The first element whose NAME matches is used.
                    if (xe.GetAttribute("NAME") == SubNameInMode)
                    {
                        docRoot = xe;
                        break;
                    }
                }
            }

            return docRoot;
        }

        //// <summary>
        /// 텍스트 문서의 고유ID를 설정
        /// </summary>
        public void SetCreateID()
        {
            XmlElement docRoot = GetMacroRoot();
            if (docRoot != null)
            {
                int iCreateID;
                // TickCount turns negative after a long uptime, so clearing the sign bit keeps the
                // ID in 0..Int32.MaxValue, e.g. -5 becomes 2147483643.
                iCreateID = System.Environment.TickCount & Int32.MaxValue;	//// Int.MaxValue는 Int.Max시스템 변수값이다

                docRoot.SetAttribute("ID", Convert.ToString(iCreateID));
                Save();
            }
        }

        //// <summary>
        /// 텍스트 문서의 고유ID를 가져오기
        /// </summary>
        /// <returns></returns> int
        public int GetCreateID()
        {
            int iCreateID = 0;
            XmlElement docRoot = GetMacroRoot();
            if (docRoot != null)
                iCreateID = GARREVEX.PublicObj.GetXmlChildNodeAttributeInt(docRoot, "ID");

            // Stays 0 when there is no macro element.
            return iCreateID;
        }

        //// <summary>
        /// 텍스트문서를 전체경로에 저장 
        /// </summary>
        public void Save()
        {
            // Saving is skipped when the path has no file-name part, so an unset or folder-only
            // path never writes.
            String tmp = Path.GetFileNameWithoutExtension(fullFilePathName);
            if (string.IsNullOrEmpty(tmp) != true)
                Save(FullFilePathName);
        }

        //// <summary>
        /// 텍스트에 입력처리
        /// </summary>
        /// <param name="contentStr"></param>
        public void InputText(String contentStr)
        {
            XmlElement ptCell = GetMacroRoot();
            if (ptCell == null)
            {
                // A missing macro element is built first, and building it saves the file.
                Create();
                ptCell = GetMacroRoot();
            }
            if (ptCell != null)
            {
                XmlNode ptxNode = ptCell.SelectSingleNode("Content");
                if (ptxNode == null)
                {
                    XmlNode pNode = CreateElement("Content");
                    ptxNode = pNode;
                    // The new text changes only the in-memory document; a later Save writes it.
                    ptxNode.InnerText = contentStr;
                    ptCell.AppendChild(pNode);
                }
                else
                {
                    ptxNode.InnerText = contentStr;
                }
            }
            else
                Create();
        }

        //// <summary>
        /// 텍스트를 출력
        /// </summary>
        /// <returns></returns>
        public String OutputText()
        {
            string strText = "";
            XmlElement ptCell = GetMacroRoot();
            if (ptCell != null)
            {
                strText = GARREVEX.PublicObj.GetXmlChildNodeValueStr(ptCell, "Content");
            }

            // Returns "" when there is no macro element.
            return strText;
        }

        //// <summary>
        /// 동일한 텍스트인지 확인
        /// </summary>
        /// <param name="strContent"></param>
        /// <returns></returns>
        public bool IsSameContent(string strContent)
        {
            bool bRes = true;
            string oldContent = OutputText();
            // The length check gives a quick mismatch; the result equals plain string equality,
            // and a missing macro compares as "".
            if (oldContent.Length != strContent.Length)
                bRes = false;
            else
            {
                if (oldContent != strContent)
                    bRes = false;
            }
            return bRes;
        }

    }

}
