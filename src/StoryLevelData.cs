/*
 * Editor-created asset for a story level: a video clip, world and level numbers, a title term and
 * its segments.
 */
using UnityEngine;
using UnityEngine.Video;

[CreateAssetMenu(fileName = "StoryLevelData", menuName = "ScriptableObjects/StoryLevelData")]
public class StoryLevelData : ScriptableObject
{
    public VideoClip Clip;

    public int World;
    public int Level;

    public string TitleTerm;

    public StoryLevelSegmentData[] Segments;
}
