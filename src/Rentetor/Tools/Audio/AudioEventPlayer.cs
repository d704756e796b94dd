using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Rentetor.Tools.Audio
{
    /// <summary>
    /// Record of one play of an audio event: what, where, with which parameters, and when it
    /// starts (after its delay) and ends (after the event's duration, or when stopped).
    /// </summary>
    public sealed class AudioEventPlayer : IAudioEventPlayer
    {
        private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();
        private readonly Vector3 _position;
        private readonly float _startTime;
        private bool _stopped;

        /// <summary>
        /// A sound that follows a transform is recorded at the transform's position; the
        /// parameters are copied, as callers hand pooled dictionaries.
        /// </summary>
        internal AudioEventPlayer(AudioEvent audioEvent, Transform follow, Vector3 position, float delay, Dictionary<string, float> parameters)
        {
            Event = audioEvent;
            _position = follow != null ? follow.position : position;
            _startTime = Time.time + delay;
            if (parameters != null)
            {
                foreach (KeyValuePair<string, float> parameter in parameters)
                {
                    _parameters[parameter.Key] = parameter.Value;
                }
            }
        }

        public AudioEvent Event { get; }

        /// <summary>
        /// Not stopped, and started no longer than the event's duration ago (a delayed one counts
        /// from its start).
        /// </summary>
        public bool IsPlaying => !_stopped && Time.time <= _startTime + Event.Duration;

        public void Stop()
        {
            _stopped = true;
        }

        public override string ToString()
        {
            using (PoolableStringBuilder.Pool(out StringBuilder builder))
            {
                builder.Append(Event.name).Append(" at ").Append(_position);
                if (_startTime > Time.time)
                {
                    builder.Append(" in ").Append(_startTime - Time.time).Append('s');
                }
                foreach (KeyValuePair<string, float> parameter in _parameters)
                {
                    builder.Append(' ').Append(parameter.Key).Append('=').Append(parameter.Value);
                }
                return builder.ToString();
            }
        }
    }
}
