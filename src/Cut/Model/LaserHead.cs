namespace Flux
{
    /// <summary>The laser head of a cutting machine: the piercing methods it has and what it supports.</summary>
    public class LaserHead
    {
        public LaserHead(EPierce[] pierces, bool pingPong, bool detectLine)
        {
            Pierces = pierces;
            SupportsPingPong = pingPong;
            DetectLine = detectLine;
        }

        /// <summary>The piercing methods, the first being the default</summary>
        public EPierce[] Pierces { get; }
        /// <summary>Can the head cut a sequence of short lines back and forth (ping-pong)?</summary>
        public bool SupportsPingPong { get; }
        /// <summary>Does the head detect the sheet edges before cutting?</summary>
        public bool DetectLine { get; }

        /// <summary>Number of cutting heads (one here)</summary>
        public int HeadCount => 1;

        /// <summary>Can the head tilt to cut bevels? (not the heads here)</summary>
        public bool BevelCutting => false;
    }
}
