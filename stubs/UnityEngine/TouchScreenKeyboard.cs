// Stand-in for Unity's TouchScreenKeyboard: Open gives a keyboard object that holds its text and stays open (not done)
// until the player's text is typed into it (Submit, the host's `keyboard` line); no on-screen keyboard is ever shown, so
// visible is false and area is empty.
namespace UnityEngine
{
    public enum TouchScreenKeyboardType
    {
        Default = 0,
        ASCIICapable = 1,
        NumbersAndPunctuation = 2,
        URL = 3,
        NumberPad = 4,
        PhonePad = 5,
        NamePhonePad = 6,
        EmailAddress = 7,
        Social = 9,
        Search = 10
    }

    public class TouchScreenKeyboard
    {
        public enum Status { Visible = 0, Done = 1, Canceled = 2, LostFocus = 3 }

        TouchScreenKeyboard(string text, TouchScreenKeyboardType type)
        {
            this.text = text ?? "";
            this.type = type;
            active = true;
            status = Status.Visible;
            s_Open = this;
        }

        public static bool isSupported => false;
        public static bool visible => false;
        public static Rect area => new Rect(0f, 0f, 0f, 0f);
        public static bool hideInput { get; set; }

        public string text { get; set; }
        public bool active { get; set; }
        public TouchScreenKeyboardType type { get; private set; }
        public Status status { get; private set; }
        public bool done => status != Status.Visible;
        public bool wasCanceled => status == Status.Canceled;
        public int characterLimit { get; set; }

        static TouchScreenKeyboard s_Open;

        /// <summary>Stand-in only: the player types text into the keyboard opened last and taps done; false if none is open.</summary>
        public static bool Submit(string text)
        {
            if (s_Open == null || s_Open.done) return false;
            s_Open.text = text;
            s_Open.status = Status.Done;
            s_Open.active = false;
            return true;
        }

        public static TouchScreenKeyboard Open(string text) => Open(text, TouchScreenKeyboardType.Default);

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType) => new TouchScreenKeyboard(text, keyboardType);

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure) =>
            new TouchScreenKeyboard(text, keyboardType);
    }
}
