/*
 * Groups an SVG record, its shape keys and a string-to-color map, which the constructor creates
 * empty and callers fill but cannot replace.
 */
using System.Collections.Generic;
using RenneDex.Models.DB;
using Xamarin.Forms;

namespace RenneDex.Models.CognitiveChallenges
{
    public class ShapeQuestion
    {
        public ShapeQuestion()
        {
            ColorMap = new Dictionary<string, Color>();
        }

        public CognitiveSVGs CognitiveSVGs { get; set; }

        public Dictionary<string, Color> ColorMap { get; }

        public CognitiveShapeKeys CognitiveShapeKeys { get; set; }
    }
}
