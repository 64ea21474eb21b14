// Stand-in for MoCapComponent's Visual Gesture Builder database: a real .gbd file is a trained
// model, which nothing here reads. This one reads a plain text form instead, one gesture a line:
// its name, then Discrete or Continuous.
using System;
using System.Collections.Generic;
using System.IO;

namespace MoCapComponent.VisualGestureBuilder
{
    /// <summary>
    /// The kinds of gesture.
    /// </summary>
    public enum GestureType
    {
        Discrete,
        Continuous
    }

    /// <summary>
    /// One gesture of a database.
    /// </summary>
    public class Gesture
    {
        internal Gesture(string name, GestureType gestureType)
        {
            Name = name;
            GestureType = gestureType;
        }

        /// <summary>
        /// The gesture's name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Whether the gesture gives a confidence or a progress.
        /// </summary>
        public GestureType GestureType { get; }
    }

    /// <summary>
    /// The gestures of one database file.
    /// </summary>
    public class VisualGestureBuilderDatabase
    {
        /// <summary>
        /// The gestures, in the file's order.
        /// </summary>
        public List<Gesture> AvailableGestures { get; } = new List<Gesture>();

        /// <summary>
        /// Reads a database file.
        /// </summary>
        /// <param name="path">The file's path, whose backslashes separate folders.</param>
        /// <returns>The database, or null when the file does not exist.</returns>
        public static VisualGestureBuilderDatabase Create(string path)
        {
            string file = path.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(file))
            {
                return null;
            }
            VisualGestureBuilderDatabase database = new VisualGestureBuilderDatabase();
            foreach (string line in File.ReadAllLines(file))
            {
                string gesture = line.Trim();
                int typeStart = gesture.LastIndexOf(' ');
                if (typeStart > 0)
                {
                    GestureType type = (GestureType)Enum.Parse(typeof(GestureType), gesture.Substring(typeStart + 1));
                    database.AvailableGestures.Add(new Gesture(gesture.Substring(0, typeStart).Trim(), type));
                }
            }
            return database;
        }
    }
}
