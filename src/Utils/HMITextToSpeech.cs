/*
 * Wraps one Android TextToSpeech engine, created on first access to Instance. Until OnInit reports
 * success, Speak and both setters do nothing and return false.
 */
using Android.Speech.Tts;

namespace HMI.Utils
{
    /// <summary>
    /// The one speech engine the platform calls, created on first access.
    /// </summary>
    public class HMITextToSpeech : Java.Lang.Object, TextToSpeech.IOnInitListener
    {
        private static HMITextToSpeech instance;
        private TextToSpeech tts;
        private bool ready;

        public static HMITextToSpeech Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new HMITextToSpeech();
                }
                return instance;
            }
        }

        private HMITextToSpeech()
        {
            tts = new TextToSpeech(Global.Context, this);
        }

        public void OnInit(OperationResult status)
        {
            // A failed init leaves every call returning false for the life of the instance.
            ready = status == OperationResult.Success;
        }

        public bool Speak(string text)
        {
            // QueueMode.Add queues the text after anything already being spoken.
            return ready && tts.Speak(text, QueueMode.Add, null, null) == OperationResult.Success;
        }

        public bool SetSpeechRate(float rate)
        {
            return ready && tts.SetSpeechRate(rate) == OperationResult.Success;
        }

        public bool SetSpeechPitch(float pitch)
        {
            return ready && tts.SetPitch(pitch) == OperationResult.Success;
        }
    }
}
