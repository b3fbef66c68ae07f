/*
 * Editor-created asset for one story segment: an image plus name and text terms.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "StoryLevelSegment", menuName = "ScriptableObjects/StoryLevelSegment")]
public class StoryLevelSegmentData : ScriptableObject
{
    public Sprite Image;

    public string NameTerm;
    public string TextTerm;
}
