using System;

namespace Syvatec.Core.Interfaces
{
    /// <summary>
    /// One dialog request: the platform shows it and stores the answer in Bool_Result (YES_NO) or
    /// String_Result (CHOICE).
    /// </summary>
    public class DisplayDialogArgs : EventArgs
    {
        public enum DisplayDialogType { ALERT, YES_NO, CHOICE }

        public DisplayDialogType DialogType { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Accept { get; set; }
        public string Cancel { get; set; }
        public string[] Buttons { get; set; }
        public bool Bool_Result { get; set; }
        public string String_Result { get; set; }
    }
}
