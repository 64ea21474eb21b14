// Stand-in for MoCapComponent's Visual Gesture Builder frame source and reader: no trained model
// is evaluated. Each frame holds the values that the sensor's caller passed for the gestures.
using System;
using System.Collections.Generic;

namespace MoCapComponent.VisualGestureBuilder
{
    /// <summary>
    /// Gives gesture frames for the body with the tracking id.
    /// </summary>
    public class VisualGestureBuilderFrameSource
    {
        private readonly List<Gesture> gestures = new List<Gesture>();
        private readonly List<VisualGestureBuilderFrameReader> readers = new List<VisualGestureBuilderFrameReader>();

        /// <summary>
        /// The id of the followed body; 0 follows none.
        /// </summary>
        public ulong TrackingId { get; set; }

        /// <summary>
        /// The gestures that the frames hold results for.
        /// </summary>
        public IList<Gesture> Gestures
        {
            get { return gestures; }
        }

        /// <summary>
        /// Creates a source on a sensor.
        /// </summary>
        /// <param name="sensor">The sensor that feeds the source.</param>
        /// <param name="initialTrackingId">The id of the followed body.</param>
        public static VisualGestureBuilderFrameSource Create(KinectSensor sensor, ulong initialTrackingId)
        {
            VisualGestureBuilderFrameSource source = new VisualGestureBuilderFrameSource();
            source.TrackingId = initialTrackingId;
            sensor.Sources.Add(source);
            return source;
        }

        /// <summary>
        /// Adds a gesture, unless it is already there.
        /// </summary>
        public void AddGesture(Gesture gesture)
        {
            if (!gestures.Contains(gesture))
            {
                gestures.Add(gesture);
            }
        }

        /// <summary>
        /// Opens a reader of this source's frames.
        /// </summary>
        public VisualGestureBuilderFrameReader OpenReader()
        {
            VisualGestureBuilderFrameReader reader = new VisualGestureBuilderFrameReader();
            readers.Add(reader);
            return reader;
        }

        /// <summary>
        /// Builds a frame from the sensor's values and hands it to each reader that is not paused.
        /// </summary>
        /// <param name="values">The value of each gesture, by gesture name.</param>
        internal void Receive(IDictionary<string, float> values)
        {
            if (TrackingId == 0)
            {
                return;
            }
            VisualGestureBuilderFrame frame = new VisualGestureBuilderFrame(this);
            foreach (Gesture gesture in gestures)
            {
                float value;
                if (!values.TryGetValue(gesture.Name, out value))
                {
                    continue;
                }
                if (gesture.GestureType == GestureType.Discrete)
                {
                    frame.DiscreteGestureResults.Add(gesture, new DiscreteGestureResult(value));
                }
                else
                {
                    frame.ContinuousGestureResults.Add(gesture, new ContinuousGestureResult(value));
                }
            }
            foreach (VisualGestureBuilderFrameReader reader in readers)
            {
                if (!reader.IsPaused)
                {
                    reader.Raise(frame);
                }
            }
        }
    }

    /// <summary>
    /// Raises an event for each frame of its source.
    /// </summary>
    public class VisualGestureBuilderFrameReader
    {
        /// <summary>
        /// Whether frames are held back.
        /// </summary>
        public bool IsPaused { get; set; }

        /// <summary>
        /// Raised for each frame, with the reader as sender.
        /// </summary>
        public event EventHandler<VisualGestureBuilderFrameArrivedEventArgs> FrameArrived;

        internal void Raise(VisualGestureBuilderFrame frame)
        {
            if (FrameArrived != null)
            {
                FrameArrived(this, new VisualGestureBuilderFrameArrivedEventArgs(new VisualGestureBuilderFrameReference(frame)));
            }
        }
    }

    /// <summary>
    /// The data of the FrameArrived event.
    /// </summary>
    public class VisualGestureBuilderFrameArrivedEventArgs : EventArgs
    {
        internal VisualGestureBuilderFrameArrivedEventArgs(VisualGestureBuilderFrameReference frameReference)
        {
            FrameReference = frameReference;
        }

        /// <summary>
        /// The arrived frame.
        /// </summary>
        public VisualGestureBuilderFrameReference FrameReference { get; }
    }

    /// <summary>
    /// Refers to an arrived frame.
    /// </summary>
    public class VisualGestureBuilderFrameReference
    {
        private readonly VisualGestureBuilderFrame frame;

        internal VisualGestureBuilderFrameReference(VisualGestureBuilderFrame frame)
        {
            this.frame = frame;
        }

        /// <summary>
        /// Gives the frame.
        /// </summary>
        public VisualGestureBuilderFrame AcquireFrame()
        {
            return frame;
        }
    }

    /// <summary>
    /// The results of one frame.
    /// </summary>
    public class VisualGestureBuilderFrame : IDisposable
    {
        internal VisualGestureBuilderFrame(VisualGestureBuilderFrameSource source)
        {
            VisualGestureBuilderFrameSource = source;
        }

        /// <summary>
        /// The source of the frame.
        /// </summary>
        public VisualGestureBuilderFrameSource VisualGestureBuilderFrameSource { get; }

        /// <summary>
        /// The progress of each continuous gesture.
        /// </summary>
        public Dictionary<Gesture, ContinuousGestureResult> ContinuousGestureResults { get; } = new Dictionary<Gesture, ContinuousGestureResult>();

        /// <summary>
        /// The confidence of each discrete gesture.
        /// </summary>
        public Dictionary<Gesture, DiscreteGestureResult> DiscreteGestureResults { get; } = new Dictionary<Gesture, DiscreteGestureResult>();

        /// <summary>
        /// Holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The result of a discrete gesture.
    /// </summary>
    public class DiscreteGestureResult
    {
        internal DiscreteGestureResult(float confidence)
        {
            Confidence = confidence;
        }

        /// <summary>
        /// How sure the gesture is.
        /// </summary>
        public float Confidence { get; }
    }

    /// <summary>
    /// The result of a continuous gesture.
    /// </summary>
    public class ContinuousGestureResult
    {
        internal ContinuousGestureResult(float progress)
        {
            Progress = progress;
        }

        /// <summary>
        /// How far the gesture has gone.
        /// </summary>
        public float Progress { get; }
    }
}
