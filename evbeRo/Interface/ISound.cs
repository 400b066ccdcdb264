/*
 * Platform contract for playing a numbered sound with optional vibration of a given time, and
 * querying haptics support.
 */
using Xamarin.Forms;
using evbeRo;
using evbeRo.Util;
using evbeRo.Items;
using evbeRo.Interface;
using evbeRo.Comms;



namespace evbeRo.Interface
{
    public interface ISound
    {

        void PlaySound(int sound, bool vibrate, long vib_time);

        bool HapticsSupported();

    }
}
