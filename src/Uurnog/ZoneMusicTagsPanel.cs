/*
 * Edits four text fields of a zone: pattern, music tags, cutscene pattern and cutscene music tags.
 * Initialize fills each input only when the zone's value is not null, so a field whose value is
 * null keeps the text it already had.
 */
using DravaVia;
using Toolbox;
using UnityEngine;
using UnityEngine.UI;
using static Uurnog.ZoneEditor;

namespace Uurnog
{
    public class ZoneMusicTagsPanel : ZoneParameterPanelBase
    {
        public InputField patternField;
        public InputField tagsField;
        public InputField cutscenePatternField;
        public InputField cutsceneTagsField;

        protected override void Initialize()
        {
            if (zone.pattern != null)
            {
                patternField.text = zone.pattern;
            }
            if (zone.musicTags != null)
            {
                tagsField.text = zone.musicTags;
            }
            if (zone.cutscenePattern != null)
            {
                cutscenePatternField.text = zone.cutscenePattern;
            }
            if (zone.cutsceneMusicTags != null)
            {
                cutsceneTagsField.text = zone.cutsceneMusicTags;
            }
        }

        /// <summary>
        /// All four are written back without checks, so a value that was null becomes whatever text
        /// the field holds, such as an empty string.
        /// </summary>
        public override void Apply(bool isCurrentZone)
        {
            zone.pattern = patternField.text;
            zone.musicTags = tagsField.text;
            zone.cutscenePattern = cutscenePatternField.text;
            zone.cutsceneMusicTags = cutsceneTagsField.text;
        }
    }
}
