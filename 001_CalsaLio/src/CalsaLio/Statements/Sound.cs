using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    /// <summary>
    /// The SOUND statement, in two forms:
    /// SOUND filename, sync                     - play a sound file
    /// SOUND id, frequency, duration, sync      - play a tone on a screen
    /// (sync &lt;&gt; 0 waits until the sound has finished).
    /// </summary>
    public class Sound : LineUnit
    {
        private Expression screen;
        private Expression filename;
        private Expression frequency;
        private Expression duration;
        private Expression sync;

        // the screen id of the tone form, null for the file form
        public Expression Screen
        {
            get { return screen; }
        }

        // the file name of the file form, null for the tone form
        public Expression Filename
        {
            get { return filename; }
        }

        public Expression Frequency
        {
            get { return frequency; }
        }

        public Expression Duration
        {
            get { return duration; }
        }

        public Expression Sync
        {
            get { return sync; }
        }

        /// <summary>
        /// File form: screen, frequency and duration stay null. toString selects this form because
        /// screen is null.
        /// </summary>
        public Sound(Expression filename, Expression sync)
            : base()
        {
            setPrimaryOp(Op.SOUND_TOKEN);
            this.screen = null;
            this.filename = filename;
            this.frequency = null;
            this.duration = null;
            this.sync = sync;
        }

        /// <summary>
        /// Tone form: toString tells the forms apart by screen alone, so screen must be non-null
        /// here.
        /// </summary>
        public Sound(Expression screen, Expression frequency, Expression duration, Expression sync)
            : base()
        {
            setPrimaryOp(Op.SOUND_TOKEN);
            this.screen = screen;
            this.filename = null;
            this.frequency = frequency;
            this.duration = duration;
            this.sync = sync;
        }

        public override string toString()
        {
            // A null screen marks the file form, which prints only filename and sync.
            if (screen == null)
                return "SOUND " + filename.toString() + ", " + sync.toString();

            return "SOUND " + screen.toString() + ", " + frequency.toString() +
                ", " + duration.toString() + ", " + sync.toString();
        }
    }
}
