using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RenneDex.Controls;
using RenneDex.Controls.ViewModels;
using RenneDex.DataAccess.Services;
using RenneDex.Models.DB;
using RenneDex.Repositories;
using Xamarin.Forms;

namespace RenneDex.Services
{
    /// <summary>
    /// Loads the app's art into its SVG controls: the SVG and PNG files embedded as
    /// RenneDex.Graphics.*, SVG text and paths that come from the server, and the exercise
    /// animations kept in the database (a JSON list of SVG path frames).
    /// </summary>
    public static class SVGServices
    {
        private const string GraphicsPrefix = "RenneDex.Graphics.";

        private static readonly Assembly GraphicsAssembly = typeof(SVGServices).Assembly;

        /// <summary>
        /// Why an animation did not load from the database.
        /// </summary>
        public enum ReasonCode
        {
            Loaded,
            NotFound,
            NewerAvailable,
            Unreadable,
        }

        /// <summary>
        /// What LoadAnimationFromDbAsync found: whether it is shown and, if not, why; Animations
        /// is the row kept (a new one for the exercise when there was none).
        /// </summary>
        public class AnimationLoadResult
        {
            public bool Loaded { get; set; }
            public ReasonCode ReasonCode { get; set; }
            public BranelinAnimations Animations { get; set; }
        }

        /// <summary>
        /// The text of an embedded file (full resource name), or null when there is no such file.
        /// </summary>
        public static string LoadFromResource(string resourceName)
        {
            using Stream stream = OpenResource(resourceName);
            if (stream == null)
            {
                return null;
            }

            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        public static async Task<string> LoadFromResourceAsync(string resourceName)
        {
            using Stream stream = OpenResource(resourceName);
            if (stream == null)
            {
                return null;
            }

            using var reader = new StreamReader(stream);
            return await reader.ReadToEndAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Shows an embedded SVG file in the control.
        /// </summary>
        public static void LoadImageFromFile(SVGControl control, string resourceName, Color color)
        {
            LoadImage(control, LoadFromResource(resourceName), color);
        }

        /// <summary>
        /// Shows an SVG document (its text, or Base64) in the control.
        /// </summary>
        public static void LoadImage(SVGControl control, string svgImage, Color color)
        {
            if (control == null || string.IsNullOrEmpty(svgImage))
            {
                return;
            }

            control.SetSVG(new Tuple<List<string>, string>(null, svgImage), SvgDataType.SvgImage, color);
        }

        /// <summary>
        /// Shows one SVG path in the control.
        /// </summary>
        public static void LoadPath(SVGControl control, string svgPath, Color color)
        {
            if (control == null || string.IsNullOrEmpty(svgPath))
            {
                return;
            }

            control.SetSVG(new Tuple<List<string>, string>(new List<string> { svgPath }, null), SvgDataType.SvgPath, color);
        }

        /// <summary>
        /// Plays the SVG path frames in the control.
        /// </summary>
        public static void LoadAnimation(SVGControl control, List<string> frames, Color color)
        {
            if (control == null || frames == null || frames.Count == 0)
            {
                return;
            }

            control.SetSVG(new Tuple<List<string>, string>(frames, null), SvgDataType.SvgPath, color);
        }

        /// <summary>
        /// The PNG picture of an exercise code or of an embedded SVG's name, or null when there is
        /// none.
        /// </summary>
        public static ImageSource LoadPngThumbnail(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            string resourceName = name.StartsWith(GraphicsPrefix, StringComparison.Ordinal) ? name : GraphicsPrefix + name;
            if (resourceName.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
            {
                resourceName = resourceName.Substring(0, resourceName.Length - 4);
            }

            if (!resourceName.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
            {
                resourceName += ".png";
            }

            return GraphicsAssembly.GetManifestResourceInfo(resourceName) == null
                ? null
                : ImageSource.FromResource(resourceName, GraphicsAssembly);
        }

        /// <summary>
        /// Plays the exercise's animation kept in the database, unless there is none, the server
        /// has a newer version (svgVersion) or it cannot be read.
        /// </summary>
        public static async Task<AnimationLoadResult> LoadAnimationFromDbAsync(SVGControl control, string exerciseCode, BranelinRepository repository, int svgVersion = 0)
        {
            BranelinAnimations animations = repository == null ? null : await repository.GetAnimationAsync(exerciseCode).ConfigureAwait(true);
            if (animations == null || string.IsNullOrEmpty(animations.Animation))
            {
                return new AnimationLoadResult
                {
                    ReasonCode = ReasonCode.NotFound,
                    Animations = animations ?? new BranelinAnimations { Id = exerciseCode }
                };
            }

            if (svgVersion > animations.SvgVersion)
            {
                return new AnimationLoadResult { ReasonCode = ReasonCode.NewerAvailable, Animations = animations };
            }

            List<string> frames;
            try
            {
                frames = JsonConvert.DeserializeObject<List<string>>(animations.Animation);
            }
            catch (JsonException)
            {
                frames = null;
            }

            if (frames == null || frames.Count == 0)
            {
                return new AnimationLoadResult { ReasonCode = ReasonCode.Unreadable, Animations = animations };
            }

            LoadAnimation(control, frames, AnimationColor());
            return new AnimationLoadResult { Loaded = true, ReasonCode = ReasonCode.Loaded, Animations = animations };
        }

        /// <summary>
        /// The current exercise's animation from the database, else its still picture.
        /// </summary>
        public static async Task LoadAnimationFromCurrentOrDB(SVGControl control, string exerciseCode, BranelinRepository repository)
        {
            var exercise = AutoFacResolver.Resolve<IDataCache>().CurrentExercise;
            var result = await LoadAnimationFromDbAsync(control, exerciseCode, repository, exercise?.SvgVersion ?? 0).ConfigureAwait(true);
            if (!result.Loaded)
            {
                LoadImage(control, exercise?.SvgImage, AnimationColor());
            }
        }

        private static Stream OpenResource(string resourceName)
        {
            return string.IsNullOrEmpty(resourceName) ? null : GraphicsAssembly.GetManifestResourceStream(resourceName);
        }

        private static Color AnimationColor()
        {
            return Application.Current?.Resources != null && Application.Current.Resources.TryGetValue("branelin_blue", out var color) && color is Color blue
                ? blue
                : Color.Black;
        }
    }
}
