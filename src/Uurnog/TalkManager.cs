/*
 * Plays a talk line on the first free TalkVoice in the pool built by the base class; when every
 * voice is busy the line is dropped.
 */
using System.Linq;
using UnityEngine;

namespace Uurnog
{
    public class TalkManager : VoiceManagerBase
    {
        private TalkVoice[] talkVoices;
        protected override void Initialize()
        {
            // The template must be a TalkVoice, or this cast throws.
            talkVoices = voices.Select(v => (TalkVoice)v).ToArray();
        }
        public void AllocateAndPlay(TalkableBase talkable, AmplitudeTracker.Entry entry, TalkableBase.Category category)
        {
            for(int i = 0; i < numberOfVoices; i++)
            {
                if(talkVoices[i].IsFree())
                {
                    talkVoices[i].AllocateAndPlay(talkable, entry, category);
                    break;
                }
            }
        }
    }
}
