using System.Windows.Forms;

namespace CalsaLio
{
    /// <summary>
    /// The About box: RenroNor's InfoWindow showing Env.aboutInfoString.
    /// </summary>
    public class TorlafenBasicAboutBox : RenroNor.InfoWindow
    {
        public TorlafenBasicAboutBox()
        {
            Text = "About CalsaLio";
            // Both names must exist in the InfoWindow's Controls. The indexer returns null for an
            // unknown name, and this line would then throw.
            Controls["infoArea"].Text = Env.aboutInfoString;
            // Dismiss ends ShowDialog with a result: after a bare Hide() Mono leaves the console disabled
            ((Button)Controls["dismissButton"]).DialogResult = DialogResult.OK;
        }
    }
}
