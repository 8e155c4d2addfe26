/*
 * Value converters of the game and training lists: each turns a list item into the text, picture,
 * style or flag that one part of its row shows.
 */
using System;
using System.Globalization;
using RenneDex.Models.BuiltIn;
using Xamarin.Forms;

namespace RenneDex.Services
{
    /// <summary>The game's (or category's) name.</summary>
    public class GamePickerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is GameInfoStruct game ? game.CategoryOrGameName : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>The game's challenge level, after its title when the list gives one.</summary>
    public class GamePickerDifficultyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is GameInfoStruct game ? Join(game.DifficultyTitle, game.Difficulty) : null;

        internal static string Join(string title, string text) =>
            string.IsNullOrEmpty(title) ? text : string.IsNullOrEmpty(text) ? title : title + " " + text;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>The game's high score, after its title when the list gives one.</summary>
    public class GamePickerHighScoreConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is GameInfoStruct game ? GamePickerDifficultyConverter.Join(game.HighScoreTitle, game.HighScore) : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>True when the game has a high score to show.</summary>
    public class GamePickerHighScoreVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is GameInfoStruct game && !string.IsNullOrEmpty(game.HighScore);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>The game's New or Locked badge text.</summary>
    public class GamePickerNewOrLockedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is GameInfoStruct game ? game.NewOrLocked : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>The style of the game's New or Locked badge.</summary>
    public class GamePickerNewOrLockedStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is GameInfoStruct game ? game.NewOrLockedStyle : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>The border colour of the game's New or Locked badge; none without a badge.</summary>
    public class GamePickerNewOrLockedBorderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is GameInfoStruct game && !string.IsNullOrEmpty(game.NewOrLocked) ? game.NewOrLockedBorder : Color.Transparent;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>The exercise's name in the training list.</summary>
    public class ListViewNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is PickerListItem item ? item.Name : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>The exercise's trophy picture (SVG text), if it earned one.</summary>
    public class ListViewImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is PickerListItem item ? item.Image : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>The width of the trophy column: one share when the exercise has a trophy, none otherwise.</summary>
    public class ListViewShowImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is PickerListItem item && !string.IsNullOrEmpty(item.Image) ? new GridLength(1, GridUnitType.Star) : new GridLength(0);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
