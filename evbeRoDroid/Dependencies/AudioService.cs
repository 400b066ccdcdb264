/*
 * Plays one of two click sounds and optionally vibrates for a given time. Both MediaPlayers are
 * created once in the constructor from raw resources, while the vibrator comes from MainActivity
 * through Context, which must be set before HapticsSupported or PlaySound is called.
 */
using Android.Media;
using evbeRo.Droid.Dependencies;
using evbeRo.Interface;
using System;
using Android.App;
using Android.Content;
using Android.OS;
using System.Linq;

namespace evbeRo.Droid.Dependencies
{
    public class AudioService : ISound
    {
        /// <summary>
        /// Used for sound 0 and for any other non-negative value except 1.
        /// </summary>
        private MediaPlayer mPlayer1;
        private MediaPlayer mPlayer2;
        // To pass on the context from MainActivity
        internal global::Android.Content.Context Context { get; set; }
        public AudioService()
        {
            mPlayer1 = MediaPlayer.Create(global::Android.App.Application.Context, Resource.Raw.zenraToPlusClick10_2);
            mPlayer2 = MediaPlayer.Create(global::Android.App.Application.Context, Resource.Raw.zenraToPlusClick22_2);
        }
        /// <summary>
        /// Both checks are needed: the activity's vibrator may be null, or may exist without
        /// vibrator hardware.
        /// </summary>
        public bool HapticsSupported()
        {
            var activity = Context as MainActivity;
            return activity.mVibrator != null && activity.mVibrator.HasVibrator;
        }
        /// <summary>
        /// vib_time is in milliseconds. A negative sound plays nothing, so a caller can vibrate
        /// alone. Errors from either part are logged and do not stop the other part.
        /// </summary>
        public void PlaySound(int sound, bool vibrate, long vib_time)
        {
            var activity = Context as MainActivity;
            if(vibrate && activity.mVibrator != null)
            {
                try
                {
                    // VibrationEffect exists from API 26 (O); older devices take the plain
                    // duration overload.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                    {
                        activity.mVibrator.Vibrate(VibrationEffect.CreateOneShot(vib_time, VibrationEffect.DefaultAmplitude));
                    }
                    else
                    {

                        activity.mVibrator.Vibrate(vib_time);//ms
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.ToString());
                }
            }

            if (sound >= 0)
            {
                try
                {
                    switch (sound)
                    {
                        case 0:
                            mPlayer1.Start();
                            break;
                        case 1:
                            mPlayer2.Start();
                            break;
                        // For example, sound 5 plays the same click as sound 0.
                        default:
                            mPlayer1.Start();
                            break;

                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.ToString());
                }
            }               
        }
    }
}
