/*
 * Builds one round of a counting quiz: GenerateShapeQuestion draws random shape pictures and gives
 * each a random color name. DetermineQuestionAndAnswers then asks how many items share a trait
 * with the first drawn item. That first item is the reference for every question, so its shape,
 * color name or key flags decide what is asked, and the count always includes it. For the animal
 * and olympics categories, AnimalQuestion or OlympicsQuestion picks the trait from those the first
 * item has. The correct count and two distinct wrong counts are stored as strings on a
 * CognitiveTriviaItemModel, which is returned paired with the drawn list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Services;
using RenneDex.Models.DB;
using RenneDex.Strings;

namespace RenneDex.Models.CognitiveChallenges
{
	public class ShapesQuizModel
	{
		private readonly IDataCache _dataCache;
		private readonly IDebugService _debugService;
		/// <summary>
		/// Trait tags that link the question text chosen by AnimalQuestion or OlympicsQuestion to
		/// the matching count in DetermineQuestionAndAnswers; Shape and Color work for any item,
		/// while the rest read flags from CognitiveShapeKeys.
		/// </summary>
		private enum Qualities
		{
			Shape,
			Color,
			Fly,
			Water,
			Wings,
			Fins,
			TwoLegs,
			FourLegs,
			Eggs,
			WinterSport,
			SummerSport,
			WaterSport,
			BallSport,
			SnowAndIce
		};

		/// <summary>
		/// Category strings compared against the category argument; any other value leaves the item
		/// count at 4 and, in DetermineQuestionAndAnswers, skips every branch, so the item has no
		/// question text and a correct answer of 0.
		/// </summary>
		public const string Basic = "basic";
		public const string Animals = "animal";
		public const string Olympics = "olympics";

		/// <summary>
		/// Parallel lists: the color name at an index in textChoices is paired with the hex color
		/// at the same index in colorChoices, so both resource strings must list entries in the
		/// same order and colorChoices must be at least as long as textChoices.
		/// </summary>
		private readonly List<string> textChoices = new List<string>();
		private readonly List<string> colorChoices = new List<string>();
		public ShapesQuizModel(IDataCache dataCache, IDebugService debugService)
		{
			_dataCache = dataCache;
			_debugService = debugService;

			textChoices.AddRange(AppResources.Stroop_TextChoices.Split(',').ToList());
			colorChoices.AddRange(AppResources.Stroop_ColorChoices.Split(',').ToList());
		}

		/// <summary>
		/// Returns null when either input list is null or when any drawn shape has no matching key;
		/// otherwise a single-entry dictionary of the question item and the drawn list. svgs must
		/// not be empty, because an index into it is always read.
		/// </summary>
		public Dictionary<CognitiveTriviaItemModel, List<ShapeQuestion>> GenerateShapeQuestion(string category, int level, List<CognitiveSVGs> svgs, List<CognitiveShapeKeys> keys)
		{
			if (svgs == null || keys == null)
			{
				return null;
			}
			var generatedCounter = new List<ShapeQuestion>();
			// Item count by category and level: basic shows 6 only at level 2, animal and olympics
			// show 6 from level 3 up, and every other case shows 4. For example, animal at level 2
			// yields 4 items and at level 3 yields 6.
			var numToMake = 4;

			switch (category)
			{
				case Basic:
					if (level == 2)
					{
						numToMake = 6;
					}
					break;
				case Animals:
				case Olympics:
					if (level > 2)
					{
						numToMake = 6;
					}
					break;
			};

			var cognitiveShapeGenerator = new Random();
			for (var i = 0; i < numToMake; i++)
			{
				// Pictures are drawn with replacement, so a shape can repeat and its count can
				// exceed 1.
				var rand = cognitiveShapeGenerator.Next(svgs.Count);
				var svg = svgs[rand];
				// Copies the picture fields into a new CognitiveSVGs and attaches the first key
				// whose Shape equals the picture's shape; no match leaves CognitiveShapeKeys null,
				// which is caught after the loop.
				generatedCounter.Add(new ShapeQuestion
				{
					CognitiveSVGs = new CognitiveSVGs
					{
						Category = svg.Category,
						Id = svg.Id,
						Shape = svg.Shape,
						SVGPath = svg.SVGPath,
						Version = svg.Version
					},
					CognitiveShapeKeys = keys.FirstOrDefault(x => x.Shape == svg.Shape)

				});

				// One index picks both the color name and its hex value from the parallel lists,
				// so each item gets one ColorMap entry chosen independently of its shape.
				rand = cognitiveShapeGenerator.Next(textChoices.Count);
				generatedCounter[i].ColorMap.Add(textChoices[rand],Xamarin.Forms.Color.FromHex(colorChoices[rand]));
			}

			// Every mismatched item is reported with the current user's id before the method
			// returns null, rather than stopping at the first one.
			var nullCheck = generatedCounter.Where(x => x.CognitiveShapeKeys == null).ToList();
			foreach (var nullCheckItem in nullCheck)
			{
				var debug = string.Format(CultureInfo.InvariantCulture, "Shape Mismatch! {0}", nullCheckItem.CognitiveSVGs.Shape);
				_debugService.TrackError(new Exception(debug), new Dictionary<string, string>{
					{ "USERID", _dataCache.Me?.Id } });
			}

			if (nullCheck.Count > 0)
			{
				return null;
			}

			// DetermineQuestionAndAnswers treats shapeQuestions[0] as the reference item, so the
			// order of the list built above matters.
			var item = DetermineQuestionAndAnswers(category, generatedCounter, level);
			return new Dictionary<CognitiveTriviaItemModel, List<ShapeQuestion>> { { item, generatedCounter } };
		}


		/// <summary>
		/// Fills Question, PreQuestion and AnswerCorrect for the category, then picks two wrong
		/// answers. correctAnswer counts over the whole list including the first item, so for the
		/// known categories it lies between 1 and the list size.
		/// </summary>
		private CognitiveTriviaItemModel DetermineQuestionAndAnswers(string category, List<ShapeQuestion> shapeQuestions, int level)
		{
			if (shapeQuestions == null)
			{
				return null;
			}
			var item = new CognitiveTriviaItemModel();
			int correctAnswer = 0;

			switch (category)
			{
				case Basic:
					// ColorOrShapeQuestion sets AnswerCorrect itself and returns the count, which
					// is still needed below to exclude it from the wrong answers.
					correctAnswer = ColorOrShapeQuestion(ref item, shapeQuestions);
					break;
				case Animals:
					// The trait is chosen only from those the first item has, so the count below
					// includes at least that item.
					var animalCharacteristic = AnimalQuestion(shapeQuestions[0], level);
					item.Question = animalCharacteristic.Values.First();
					switch (animalCharacteristic.Keys.First())
					{
						case Qualities.Shape:
							// Each case counts items matching the first item's shape or color
							// name, or having the chosen flag set, and stores the hint resource
							// for that kind of trait in PreQuestion.
							correctAnswer = shapeQuestions.Count(x => x.CognitiveSVGs.Shape == shapeQuestions[0].CognitiveSVGs.Shape);
							item.PreQuestion = AppResources.Shapes_PayAttnShape;
							break;
						case Qualities.Color:
							correctAnswer = shapeQuestions.Count(x => x.ColorMap.ContainsKey(shapeQuestions[0].ColorMap.Keys.First()));
							item.PreQuestion = AppResources.Shapes_PayAttnColor;
							break;
						case Qualities.Eggs:
							correctAnswer = shapeQuestions.Count(x => x.CognitiveShapeKeys.LayEggs);
							item.PreQuestion = AppResources.Shapes_PayAttnAnimal;
							break;
						case Qualities.Fins:
							correctAnswer = shapeQuestions.Count(x => x.CognitiveShapeKeys.HaveFins);
							item.PreQuestion = AppResources.Shapes_PayAttnAnimal;
							break;
						case Qualities.Fly:
							correctAnswer = shapeQuestions.Count(x => x.CognitiveShapeKeys.CanFly);
							item.PreQuestion = AppResources.Shapes_PayAttnAnimal;
							break;
						case Qualities.FourLegs:
							correctAnswer = shapeQuestions.Count(x => x.CognitiveShapeKeys.Have4Legs);
							item.PreQuestion = AppResources.Shapes_PayAttnLegs;
							break;
						case Qualities.TwoLegs:
							correctAnswer = shapeQuestions.Count(x => x.CognitiveShapeKeys.Have2Legs);
							item.PreQuestion = AppResources.Shapes_PayAttnLegs;
							break;
						case Qualities.Water:
							correctAnswer = shapeQuestions.Count(x => x.CognitiveShapeKeys.LiveInWater);
							item.PreQuestion = AppResources.Shapes_PayAttnAnimal;
							break;
						case Qualities.Wings:
							correctAnswer = shapeQuestions.Count(x => x.CognitiveShapeKeys.HaveWings);
							item.PreQuestion = AppResources.Shapes_PayAttnAnimal;
							break;
					}
					item.AnswerCorrect = correctAnswer.ToString(CultureInfo.CurrentCulture);

					break;
				case Olympics:
					// Same scheme as the animal branch, with sport flags from CognitiveShapeKeys
					// in place of animal traits.
					var olympicsCharacteristic = OlympicsQuestion(shapeQuestions[0], level);
					item.Question = olympicsCharacteristic.Values.First();
					switch (olympicsCharacteristic.Keys.First())
					{
						case Qualities.Shape:
							correctAnswer = shapeQuestions.Count(x => x.CognitiveSVGs.Shape == shapeQuestions[0].CognitiveSVGs.Shape);
							item.PreQuestion = AppResources.Shapes_PayAttnShape;
							break;
						case Qualities.Color:
							correctAnswer = shapeQuestions.Count(x => x.ColorMap.ContainsKey(shapeQuestions[0].ColorMap.Keys.First()));
							item.PreQuestion = AppResources.Shapes_PayAttnColor;
							break;
						case Qualities.WinterSport:
							correctAnswer = shapeQuestions.Count(x => x.CognitiveShapeKeys.WinterSport);
							item.PreQuestion = AppResources.Shapes_PayAttnSeason;
							break;
						case Qualities.SummerSport:
							correctAnswer = shapeQuestions.Count(x => x.CognitiveShapeKeys.SummerSport);
							item.PreQuestion = AppResources.Shapes_PayAttnSeason;
							break;
						case Qualities.WaterSport:
							correctAnswer = shapeQuestions.Count(x => x.CognitiveShapeKeys.WaterSport);
							item.PreQuestion = AppResources.Shapes_PayAttnWhere;
							break;
						case Qualities.BallSport:
							correctAnswer = shapeQuestions.Count(x => x.CognitiveShapeKeys.BallSport);
							item.PreQuestion = AppResources.Shapes_PayAttnWith;
							break;
						case Qualities.SnowAndIce:
							correctAnswer = shapeQuestions.Count(x => x.CognitiveShapeKeys.SnowAndIce);
							item.PreQuestion = AppResources.Shapes_PayAttnWhere;
							break;
					}
					item.AnswerCorrect = correctAnswer.ToString(CultureInfo.CurrentCulture);
					break;
			}

			// now we need two wrong answers
			var answers = new List<int>();
			// Wrong-answer candidates are 1 through Count - 1 minus the correct count. Example: 4
			// items with 2 correct gives {1, 3}; one is picked for AnswerWrong and removed, and
			// the other becomes AnswerMoreWrong, so the wrong answers never repeat each other or
			// the correct one. With 4 items all matching, the candidates are {1, 2, 3}.
			for (int i = 1; i < shapeQuestions.Count; i++)
			{
				if (i != correctAnswer)
				{
					answers.Add(i);
				}
			}
			var rand = new Random();
			var index = rand.Next(answers.Count);
			item.AnswerWrong = answers[index].ToString(CultureInfo.CurrentCulture);
			answers.RemoveAt(index);
			index = rand.Next(answers.Count);
			item.AnswerMoreWrong = answers[index].ToString(CultureInfo.CurrentCulture);

			return item;
		}


		/// <summary>
		/// Basic-category question: a coin flip chooses between counting items with the first
		/// item's shape or items carrying its color name. The shape text uses the localized plural
		/// looked up by the key's PluralResource name. Fills Question, PreQuestion and
		/// AnswerCorrect on item and returns the count.
		/// </summary>
		private int ColorOrShapeQuestion(ref CognitiveTriviaItemModel item, List<ShapeQuestion> shapeQuestions)
		{
			int answers;
			var coinflip = new Random().Next(2);
			if (coinflip == 0)
			{
				item.Question = string.Format(CultureInfo.CurrentCulture, AppResources.Shapes_HowManyShapes, AppResources.ResourceManager.GetString(shapeQuestions[0].CognitiveShapeKeys.PluralResource, CultureInfo.CurrentCulture));
				answers = shapeQuestions.Count(x => x.CognitiveSVGs.Shape == shapeQuestions[0].CognitiveSVGs.Shape);
				item.PreQuestion = AppResources.Shapes_PayAttnShape;
			}
			else
			{
				item.Question = string.Format(CultureInfo.CurrentCulture, AppResources.Shapes_HowManyColors, shapeQuestions[0].ColorMap.Keys.FirstOrDefault());
				// Matching is by color-name key, and each item holds only one entry, so this
				// counts items given the same name as the first item.
				answers = shapeQuestions.Count(x => x.ColorMap.ContainsKey(shapeQuestions[0].ColorMap.Keys.First()));
				item.PreQuestion = AppResources.Shapes_PayAttnColor;
			}
			item.AnswerCorrect = answers.ToString(CultureInfo.CurrentCulture);

			return answers;
		}

		/// <summary>
		/// Offers Shape and Color always, Fly at any level when the first item can fly, and the
		/// leg, fin, wing, egg and water traits only on even levels; one option is picked
		/// uniformly. Returns a one-entry dictionary from the chosen trait to its question text,
		/// read by the caller with Keys.First and Values.First. Example: an odd level and a
		/// non-flying first item leave only Shape and Color.
		/// </summary>
		private Dictionary<Qualities, string> AnimalQuestion(ShapeQuestion shapeQuestion, int level)
		{
			var choice = new List<Qualities> { Qualities.Shape, Qualities.Color };
			if (shapeQuestion.CognitiveShapeKeys.CanFly)
			{
				choice.Add(Qualities.Fly);
			}

			if (level % 2 == 0)
			{
				if (shapeQuestion.CognitiveShapeKeys.Have2Legs)
				{
					choice.Add(Qualities.TwoLegs);
				}
				if (shapeQuestion.CognitiveShapeKeys.Have4Legs)
				{
					choice.Add(Qualities.FourLegs);
				}
				if (shapeQuestion.CognitiveShapeKeys.HaveFins)
				{
					choice.Add(Qualities.Fins);
				}
				if (shapeQuestion.CognitiveShapeKeys.HaveWings)
				{
					choice.Add(Qualities.Wings);
				}
				if (shapeQuestion.CognitiveShapeKeys.LayEggs)
				{
					choice.Add(Qualities.Eggs);
				}
				if (shapeQuestion.CognitiveShapeKeys.LiveInWater)
				{
					choice.Add(Qualities.Water);
				}
			}
			var newQualities = new Dictionary<Qualities, string>();
			var rand = new Random();
			var index = rand.Next(choice.Count);
			switch (choice[index])
			{
				case Qualities.Shape:
					newQualities.Add(Qualities.Shape, string.Format(CultureInfo.CurrentCulture, AppResources.Shapes_HowManyShapes, AppResources.ResourceManager.GetString(shapeQuestion.CognitiveShapeKeys.PluralResource, CultureInfo.CurrentCulture)));
					break;
				case Qualities.Color:
					newQualities.Add(Qualities.Color, string.Format(CultureInfo.CurrentCulture, AppResources.Shapes_HowManyColors, shapeQuestion.ColorMap.Keys.FirstOrDefault()));
					break;
				case Qualities.Eggs:
					newQualities.Add(Qualities.Eggs, AppResources.Shapes_HowManyEggs);
					break;
				case Qualities.Fins:
					newQualities.Add(Qualities.Fins, AppResources.Shapes_HowManyFins);
					break;
				case Qualities.Fly:
					newQualities.Add(Qualities.Fly, AppResources.Shapes_HowManyFly);
					break;
				case Qualities.FourLegs:
					newQualities.Add(Qualities.FourLegs, AppResources.Shapes_HowMany4Legs);
					break;
				case Qualities.TwoLegs:
					newQualities.Add(Qualities.TwoLegs, AppResources.Shapes_HowMany2Legs);
					break;
				case Qualities.Water:
					newQualities.Add(Qualities.Water, AppResources.Shapes_HowManyWater);
					break;
				case Qualities.Wings:
					newQualities.Add(Qualities.Wings, AppResources.Shapes_HowManyWings);
					break;
			}

			return newQualities;
		}

		/// <summary>
		/// Same selection as AnimalQuestion with sport flags: SummerSport is offered at any level
		/// when the first item has it, and WaterSport, BallSport and SnowAndIce only on even
		/// levels.
		/// </summary>
		private Dictionary<Qualities, string> OlympicsQuestion(ShapeQuestion shapeQuestion, int level)
		{
			var choice = new List<Qualities> { Qualities.Shape, Qualities.Color };
			if (shapeQuestion.CognitiveShapeKeys.SummerSport)
			{
				choice.Add(Qualities.SummerSport);
			}

			if (level % 2 == 0)
			{
				if (shapeQuestion.CognitiveShapeKeys.WaterSport)
				{
					choice.Add(Qualities.WaterSport);
				}
				if (shapeQuestion.CognitiveShapeKeys.BallSport)
				{
					choice.Add(Qualities.BallSport);
				}
				if (shapeQuestion.CognitiveShapeKeys.SnowAndIce)
				{
					choice.Add(Qualities.SnowAndIce);
				}
			}

			var newQualities = new Dictionary<Qualities, string>();
			var rand = new Random();
			var index = rand.Next(choice.Count);
			switch (choice[index])
			{
				case Qualities.Shape:
					newQualities.Add(Qualities.Shape, string.Format(CultureInfo.CurrentCulture, AppResources.Shapes_HowManyShapes, AppResources.ResourceManager.GetString(shapeQuestion.CognitiveShapeKeys.PluralResource, CultureInfo.CurrentCulture)));
					break;
				case Qualities.Color:
					newQualities.Add(Qualities.Color, string.Format(CultureInfo.CurrentCulture, AppResources.Shapes_HowManyColors, shapeQuestion.ColorMap.Keys.FirstOrDefault()));
					break;
				case Qualities.SummerSport:
					newQualities.Add(Qualities.SummerSport, AppResources.Shapes_HowManySummer);
					break;
				case Qualities.WaterSport:
					newQualities.Add(Qualities.WaterSport, AppResources.Shapes_HowManyWaterSports);
					break;
				case Qualities.BallSport:
					newQualities.Add(Qualities.BallSport, AppResources.Shapes_HowManyBall);
					break;
				case Qualities.SnowAndIce:
					newQualities.Add(Qualities.SnowAndIce, AppResources.Shapes_HowManySnowIce);
					break;
			}
			return newQualities;
		}
	}
}
