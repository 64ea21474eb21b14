// Stand-in for the Kinect v2 sensor of MoCapComponent: no device is read. Its caller hands it
// each frame's gesture values, which it passes on to the gesture frame sources created on it.
using System.Collections.Generic;
using MoCapComponent.VisualGestureBuilder;

namespace MoCapComponent
{
    /// <summary>
    /// The sensor, fed by its caller in place of a device.
    /// </summary>
    public class KinectSensor
    {
        /// <summary>
        /// The gesture frame sources created on this sensor.
        /// </summary>
        internal readonly List<VisualGestureBuilderFrameSource> Sources = new List<VisualGestureBuilderFrameSource>();

        /// <summary>
        /// Hands one frame of gesture values to each gesture frame source created on this sensor.
        /// </summary>
        /// <param name="values">The value of each gesture, by gesture name.</param>
        public void FeedGestureValues(IDictionary<string, float> values)
        {
            foreach (VisualGestureBuilderFrameSource source in Sources)
            {
                source.Receive(values);
            }
        }
    }
}
