using Pelrimex.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using static Player.SceneKit;

namespace Player
{
    /// <summary>
    /// The story scenes: the StoryLevel overlay (video, portrait and the speaker's name and line,
    /// which RollingTextFade rolls out, next and exit buttons) and the StoryLevelData that the level
    /// grid shows as entries before their level. Terms: `Story/TITLE` (the entry),
    /// `StoryNames/NAME` and `StoryText/TEXT` (a segment), in Terms.tsv.
    /// </summary>
    public static partial class MainMenuScene
    {
        static partial void AddStory()
        {
            var panel = Ui("Story", Canvas, 0, 0, 1920, 1080);
            var story = panel.gameObject.AddComponent<StoryLevel>();
            var video = Ui<RawImage>("StoryVideo", panel, 0, 0, 1920, 1080);
            var layout = Ui<HorizontalLayoutGroup>("StoryLayout", panel, 0, -200, 1600, 400);
            var portrait = Ui<Image>("StoryPortrait", layout.transform, -550, 0, 400, 400);
            var name = Ui<TextMeshProUGUI>("StoryName", layout.transform, 200, 150, 1000, 60);
            var line = Ui<TextMeshProUGUI>("StoryText", layout.transform, 200, -50, 1000, 300);
            var next = Button("StoryNextButton", panel, story, nameof(StoryLevel.NextStep), "StoryMenu/Next", 760, -460, 300, 80);
            var exit = Button("StoryExitButton", panel, story, nameof(StoryLevel.Exit), "StoryMenu/Exit", 760, -460, 300, 80);

            Set(story, "_canvasGroup", panel.gameObject.AddComponent<CanvasGroup>());
            Set(story, "_videoPlayer", video.gameObject.AddComponent<VideoPlayer>());
            Set(story, "_rawImage", video);
            Set(story, "_image", portrait);
            Set(story, "_horizontalLayoutGroup", layout);
            Set(story, "_storyText", line.gameObject.AddComponent<I2.Loc.Localize>());
            Set(story, "_nameText", name.gameObject.AddComponent<I2.Loc.Localize>());
            Set(story, "_textFade", Fade(line));
            Set(story, "_nameFade", Fade(name));
            Set(story, "_nextButton", next);
            Set(story, "_exitButton", exit);
            Set(story, "_nextButtonCanvasGroup", next.gameObject.AddComponent<CanvasGroup>());
            Set(story, "_exitButtonCanvasGroup", exit.gameObject.AddComponent<CanvasGroup>());
            panel.gameObject.SetActive(false);

            // Before world 0's second level, two segments; before its fourth, one.
            Set(_worldLevels, "_storyLevels", new[]
            {
                Story(2, "Departure", ("Captain", "Departure1"), ("Pelrimex", "Departure2")),
                Story(4, "RocNest", ("Captain", "RocNest1")),
            });
            Set(_worldLevels, "_storyLevel", story);
        }

        static RollingTextFade Fade(TMP_Text text)
        {
            var fade = text.gameObject.AddComponent<RollingTextFade>();
            Set(fade, "_text", text);
            return fade;
        }

        /// <summary>A story entry before level `level` (1-based) of world 0: (name term, text term) per segment, with the speaker's portrait.</summary>
        static StoryLevelData Story(int level, string title, params (string name, string text)[] segments)
        {
            var data = ScriptableObject.CreateInstance<StoryLevelData>();
            data.name = title;
            data.Clip = Video(title);
            data.Level = level;
            data.TitleTerm = title;
            data.Segments = new StoryLevelSegmentData[segments.Length];
            for (int i = 0; i < segments.Length; i++)
            {
                var segment = data.Segments[i] = ScriptableObject.CreateInstance<StoryLevelSegmentData>();
                segment.name = $"{title}{i + 1}";
                segment.NameTerm = segments[i].name;
                segment.TextTerm = segments[i].text;
                segment.Image = Sprite(segments[i].name);
            }
            return data;
        }
    }
}
