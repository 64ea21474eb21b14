// Stand-in for the body data of MoCapComponent's Kinect wrapper: only the members that
// XEvaluation reads, set by the caller in place of a device.
using System.Collections.Generic;

namespace MoCapComponent
{
    /// <summary>
    /// One body seen by the sensor.
    /// </summary>
    public class Body
    {
        /// <summary>
        /// Whether the sensor tracks this body.
        /// </summary>
        public bool IsTracked { get; set; }

        /// <summary>
        /// The id of the tracked body.
        /// </summary>
        public ulong TrackingId { get; set; }

        /// <summary>
        /// The body's joints by type.
        /// </summary>
        public Dictionary<JointType, Joint> Joints { get; } = new Dictionary<JointType, Joint>();
    }

    /// <summary>
    /// The joints that XEvaluation reads.
    /// </summary>
    public enum JointType
    {
        SpineBase
    }

    /// <summary>
    /// One joint of a body.
    /// </summary>
    public struct Joint
    {
        /// <summary>
        /// Where the joint is, in metres from the sensor.
        /// </summary>
        public Point Position;
    }

    /// <summary>
    /// A position in metres from the sensor.
    /// </summary>
    public struct Point
    {
        /// <summary>
        /// The coordinates.
        /// </summary>
        public float X, Y, Z;
    }
}
