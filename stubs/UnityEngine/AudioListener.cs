// Stand-in for UnityEngine's AudioListener: the global volume the game sets from its sound setting.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }
}
