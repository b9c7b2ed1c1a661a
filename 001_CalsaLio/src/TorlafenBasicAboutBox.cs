using System;

namespace CalsaLio
{
    /// <summary>
    /// The About box: RenroNor's InfoWindow (read-only text and a Dismiss button that
    /// hides it, which ends ShowDialog) showing Env.aboutInfoString.
    /// </summary>
    public class TorlafenBasicAboutBox : RenroNor.InfoWindow
    {
        public TorlafenBasicAboutBox()
        {
            Text = "About CalsaLio";
            Controls["infoArea"].Text = Env.aboutInfoString + "\r\n\r\nA Torlafen BASIC interpreter.\r\n";
        }
    }
}
