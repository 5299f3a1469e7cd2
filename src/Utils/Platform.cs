/*
 * Gives the rest of the app one plain object for device features: vibration, sound playback,
 * speech and sensor readings. Platform holds only a cached Vibrator; every other call goes
 * straight to a process-wide singleton, so separate Platform instances share one media player.
 * Vibrate and the HMIMediaPlayer methods turn exceptions inside their try blocks into a false
 * result.
 */
using System;

using Android.Content;
using Android.Content.Res;
using Android.Hardware;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Speech.Tts;
using Android.Util;
using Java.Lang;
using Java.Util;
using Debug = System.Diagnostics.Debug;

namespace HMI.Utils
{
    public class Platform
    {
        public Platform()
        {
        }

        private Vibrator vibrator;
        /// <summary>
        /// The Vibrator is looked up once through Global.Context and cached. The result is true
        /// even when no vibrator service was found and nothing vibrated; it is false only when an
        /// exception is thrown.
        /// </summary>
        public bool Vibrate(long milliseconds = 500)
        {
            try
            {
                if (vibrator == null)
                {
                    vibrator = Global.Context.GetSystemService(Context.VibratorService) as Vibrator;
                }

                if (vibrator != null)
                {
                    vibrator.Vibrate(milliseconds);
                }

                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Play(string path)
        {
            return HMIMediaPlayer.Instance.Play(path);
        }

        public bool Play(Context context, int idSound)
        {
            return HMIMediaPlayer.Instance.Play(context, idSound);
        }

        public bool Stop()
        {
            return HMIMediaPlayer.Instance.Stop();
        }

        public void InitTTS()
        {
            // Only the read of Instance matters here; the returned string is discarded.
            HMITextToSpeech.Instance.ToString(); // doing this to init
        }

        public bool Speak(string str)
        {
            return HMITextToSpeech.Instance.Speak(str);
        }

        public bool SetSpeechRate(float rate)
        {
            return HMITextToSpeech.Instance.SetSpeechRate(rate);
        }

        public bool SetSpeechPitch(float pitch)
        {
            return HMITextToSpeech.Instance.SetSpeechPitch(pitch);
        }

        #region Data Sensors

        public void LoadSensor(int typeValInt)
        {
            // The int is cast straight to SensorType, so callers pass the numeric value of the
            // Android sensor type. No range check is made.
            HMISensors.Instance.Load((SensorType)typeValInt);
        }

        public int GetSensorValuesCount(int typeValInt)
        {
            return HMISensors.Instance[(SensorType)typeValInt].Count;
        }

        public double GetSensorMaxValue(int typeValInt)
        {
            return HMISensors.Instance.GetMaximumRange((SensorType)typeValInt);
        }

        public double GetSensorValue(int typeValInt, int indexValInt)
        {
            // indexValInt indexes the values held for that sensor; GetSensorValuesCount gives the
            // bound to stay under.
            return HMISensors.Instance[(SensorType)typeValInt][indexValInt];
        }

        #endregion
    }

    /// <summary>
    /// Wraps one Android MediaPlayer behind a lazily created singleton. The context overloads
    /// replace the player on each call, while Play(string) reuses the current one.
    /// </summary>
    class HMIMediaPlayer : Java.Lang.Object, IDisposable
    {
        private MediaPlayer mediaPlayer;

        private static HMIMediaPlayer instance;

        public static HMIMediaPlayer Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new HMIMediaPlayer();
                }
                return instance;
            }
        }

        private HMIMediaPlayer()
        {
            mediaPlayer = new MediaPlayer();
        }

        public bool Play(string path)
        {
            try
            {
                // SetDataSource needs a player in the idle state, which is what Stop's Reset
                // leaves behind. Prepare is synchronous, so this call blocks until the file is
                // ready.
                mediaPlayer.SetDataSource(path);
                mediaPlayer.SetAudioStreamType(Android.Media.Stream.Music);
                mediaPlayer.Prepare();
                mediaPlayer.Start();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Play(Context context, int idSound)
        {
            try
            {
                // The player replaced is released first.
                if (mediaPlayer != null)
                {
                    mediaPlayer.Release();
                }
                // MediaPlayer.Create returns an already prepared player, so no Prepare call
                // follows. If Create returns null, the next line throws and the catch yields
                // false.
                mediaPlayer = MediaPlayer.Create(context, idSound);
                mediaPlayer.SetAudioStreamType(Android.Media.Stream.Music);
                mediaPlayer.Start();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Play(Context context, Android.Net.Uri uri)
        {
            try
            {
                if (mediaPlayer != null)
                {
                    mediaPlayer.Release();
                }
                mediaPlayer = MediaPlayer.Create(context, uri);
                mediaPlayer.SetAudioStreamType(Android.Media.Stream.Music);
                mediaPlayer.Start();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Stop()
        {
            try
            {
                if (mediaPlayer != null)
                {
                    // Reset after Stop returns the player to idle, so a later Play(string) can set
                    // a new source.
                    mediaPlayer.Stop();
                    mediaPlayer.Reset();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (mediaPlayer != null)
            {
                mediaPlayer.Release();
            }
        }
    }
}
