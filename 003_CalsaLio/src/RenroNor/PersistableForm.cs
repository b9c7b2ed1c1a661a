using System.Windows.Forms;
using Microsoft.Win32;

namespace RenroNor {
    /**
     * A window that keeps its position and size.  The state is kept as a
     * FormState string in the setting "<prefix>.size" of an AttributeManager,
     * or in the value "size" of a registry key under HKEY_CURRENT_USER.
     *
     * The constructor calls preInitialise (build the controls, set DefaultFormState),
     * then setupWindowState, then postInitialise.  The state is saved when the
     * window closes.
     */
    public class PersistableForm : Form, PersistableStateInterface {
        private AttributeManager attributes;
        private string prefix;
        private string registryKey;
        private bool ownFile;

        /** Keeps the state in the registry key, e.g. "Software\\RenroNor\\SimpleTextEditor". */
        public PersistableForm(string registryKey) {
            this.registryKey = registryKey;
            initialise();
        }

        /** Keeps the state in attributes under "<prefix>.size". */
        public PersistableForm(AttributeManager attributes, string prefix) {
            this.attributes = attributes;
            this.prefix = prefix;
            initialise();
        }

        /** Keeps the state in the settings file filename under "<prefix>.size". */
        public PersistableForm(string filename, string prefix) : this(new AttributeManager(filename), prefix) {
            ownFile = true;
        }

        /** The state used when none has been saved; may be null. */
        public FormState DefaultFormState { get; set; }

        protected virtual void preInitialise() {
        }

        protected virtual void postInitialise() {
        }

        public void persistWindowState() {
            string state = new FormState(this).ToString();
            if (attributes != null) {
                attributes.addString(prefix + ".size", state);
                if (ownFile) {
                    attributes.writeAttributes();
                }
            } else {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryKey)) {
                    key.SetValue("size", state);
                }
            }
        }

        public void setupWindowState() {
            string state;
            if (attributes != null) {
                state = attributes.getString(prefix + ".size");
            } else {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryKey)) {
                    state = key == null ? null : key.GetValue("size") as string;
                }
            }
            if (state != null) {
                new FormState(state).applyTo(this);
            } else if (DefaultFormState != null) {
                DefaultFormState.applyTo(this);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e) {
            persistWindowState();
            base.OnFormClosing(e);
        }

        private void initialise() {
            preInitialise();
            setupWindowState();
            postInitialise();
        }
    }
}
