namespace App.Struct
{
    public class ProfilePanelData
    {
        /// <summary>
        /// When set, the profile links to the program at LinkProgramPath.
        /// </summary>
        public bool bLinkProgram;        //Profile Page fram Link Program
        public string LinkProgramPath = "";
    }
}
