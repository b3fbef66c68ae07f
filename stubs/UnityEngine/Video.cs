// Stand-in for UnityEngine.Video's VideoClip and VideoPlayer (Unity engine; not rebuilt here): no video is
// decoded; the player holds the clip it is given. VideoClip has a public constructor so the Player can make a
// blank placeholder.
namespace UnityEngine.Video
{
    public partial class VideoClip : Object
    {
        public VideoClip(string name) { this.name = name; }
    }

    public partial class VideoPlayer : Behaviour
    {
        public VideoClip clip;
    }
}
