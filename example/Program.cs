using MoCapComponent;
using MoCapComponent.VisualGestureBuilder;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using XEvaluation;

namespace Example
{
    /// <summary>
    /// Plays the game's part: loads an exercise and replays a recording through the Detector.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Arguments: database path, low limit, high limit, whether repetitions are expected, recording file.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 5)
            {
                Console.Error.WriteLine("usage: Example <database.gbd> <lowLimit> <highLimit> <repetitionsAreExpected> <recording>");
                return 2;
            }
            KinectSensor sensor = new KinectSensor();
            Detector detector = new Detector(sensor);
            bool loaded = detector.LoadExercise(args[0], bool.Parse(args[3]),
                double.Parse(args[1], CultureInfo.InvariantCulture), double.Parse(args[2], CultureInfo.InvariantCulture), false);
            Console.WriteLine("LoadExercise returned " + loaded);

            // The values of each line are in the database's order.
            List<Gesture> gestures = VisualGestureBuilderDatabase.Create(args[0]).AvailableGestures;
            Body user = new Body { IsTracked = true, TrackingId = 1 };
            user.Joints[JointType.SpineBase] = new Joint { Position = new Point { Z = 2 } };

            foreach (string line in File.ReadAllLines(args[4]))
            {
                string[] fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 0)
                {
                    continue;
                }
                int frameIndex = int.Parse(fields[0], CultureInfo.InvariantCulture);
                ExerciseRepetitionAccuracy result = detector.getExerciseRepetitionAccuracy(frameIndex, new[] { user });
                if (result != null)
                {
                    Console.WriteLine("frame {0}: accuracy {1:0.00}, {2}, in rhythm {3}", frameIndex, result.Accuracy, result.TextualFeedback, result.InRythm);
                }
                Dictionary<string, float> values = new Dictionary<string, float>();
                for (int i = 0; i < gestures.Count; i++)
                {
                    values[gestures[i].Name] = float.Parse(fields[i + 1], CultureInfo.InvariantCulture);
                }
                sensor.FeedGestureValues(values);
            }

            Console.WriteLine("cumulative accuracy {0:0.00}", detector.calculateExerciseCumulativeAccuracy());
            detector.CloseLog();
            return 0;
        }
    }
}
