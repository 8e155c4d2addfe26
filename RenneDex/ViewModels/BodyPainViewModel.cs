/*
 * Runs a screen where the user marks painful body areas on a front and a back body drawing, then
 * records the marks in the shared session feedback. Events from the body-pain state machine pick
 * which side is shown: each handler loads that side's SVG, draws a circle for each touch point on
 * that side and removes the others. The front-state handler calls Init, which attaches the tap
 * handler. A released tap is turned into fractions of the canvas size, matched by HitDetect
 * against the visible side's points, and toggles that point, which is then redrawn. NextCommand
 * saves all selections when leaving the back side; BackCommand steps back to the front or into the
 * PD&EF flow, and Dispose detaches every handler.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RenneDex.Controls;
using RenneDex.Controls.ViewModels;
using RenneDex.Services;
using static RenneDex.Services.SessionFeedbackData;
using RenneDex.Strings;
using RenneDex.StateMachine;
using RenneDex.BranelinShared;
using Xamarin.Forms;

namespace RenneDex.ViewModels
{
    public class BodyPainViewModel : ViewModel, IDisposable
    {
        // The feedback being filled in (SessionFeedbackData's), not the namespace of the same name.
        private static Models.BranelinAPI.SessionFeedback SessionFeedback => SessionFeedbackData.SessionFeedback;

        /// <summary>
        /// Guards Init so the tap handler is attached only once, even though the front-state
        /// handler calls Init every time the front is shown.
        /// </summary>
        bool initialized = false;
        readonly BodyPainStateMachine bodyPainStateMachine;
        /// <summary>
        /// Starts on the front side and is updated by the two state handlers; NextCommand and
        /// BackCommand choose their action from it.
        /// </summary>
        BodyPainStateMachine.BodyPainState currentState = BodyPainStateMachine.BodyPainState.BodyPainFrontState;

        /// <summary>
        /// Both sizes are fractions of the canvas, so hot spots scale with the control.
        /// </summary>
        private const float HotSpotRadiusPct = 0.025f;
        /// <summary>
        /// Also reused in HitDetect as the vertical hit tolerance (±0.03 of the canvas height).
        /// </summary>
        private const float HotSpotTextFontSizePct = 0.03f;

        /// <summary>
        /// Besides backing the bindable properties, these fields decide in HitDetect which side's
        /// points can be hit.
        /// </summary>
        bool isFrontShowing = false;
        bool isBackShowing = false;
        string bodyLabel;

        /// <summary>
        /// Each id serves as the SvgControl layer id of its circle, the key for its label in
        /// GetPainPointLabel and the lookup key in SaveResults.
        /// </summary>
        private const string Head = "Head";
        private const string Ankle = "Ankle";
        private const string Calf = "Calf";
        private const string Chest = "Chest";
        private const string Elbow = "Elbow";
        private const string Foot = "Foot";
        private const string Hamstring = "Hamstring";
        private const string Hand = "Hand";
        private const string Hip = "Hip";
        private const string Knee = "Knee";
        private const string LowerBack = "LowerBack";
        private const string Neck = "Neck";
        private const string Shin = "Shin";
        private const string Shoulder = "Shoulder";
        private const string Stomach = "Stomach";
        private const string Thigh = "Thigh";
        private const string UpperBack = "UpperBack";

        /// <summary>
        /// Must be assigned before Init or either state handler runs, since they use it without a
        /// null check; only Dispose tolerates null.
        /// </summary>
        public SVGControl SvgControl { get; set; }

        /// <summary>
        /// The list lives as long as the view model, so each IsSelected flag keeps its value while
        /// the user switches sides. Positions are fractions of canvas width and height. Order
        /// matters: HitDetect returns the first match, so where boxes overlap the earlier entry
        /// wins, e.g. at (0.575, 0.36) both Elbow and Stomach match and Elbow is chosen.
        /// </summary>
        readonly List<TouchPoint> touchPoints = new List<TouchPoint>()
        {
            new TouchPoint {TouchId = Head, PctX = 0.57f, PctY = 0.025f, IsSelected = false, IsFrontBody = true, IsTextLeft = false },
            new TouchPoint {TouchId = Ankle, PctX = 0.62f, PctY = 0.94f, IsSelected = false, IsFrontBody = true, IsTextLeft = false  },
            new TouchPoint {TouchId = Calf, PctX = 0.59f, PctY = 0.83f, IsSelected = false, IsFrontBody = false, IsTextLeft = false  },
            new TouchPoint { TouchId = Chest, PctX = 0.43f, PctY = 0.24f, IsSelected = false, IsFrontBody = true, IsTextLeft = false  },
            new TouchPoint { TouchId = Elbow, PctX = 0.67f, PctY = 0.35f, IsSelected = false, IsFrontBody = true, IsTextLeft = false  },
            new TouchPoint {TouchId = Foot, PctX = 0.37f, PctY = 0.97f, IsSelected = false, IsFrontBody = true, IsTextLeft = false  },
            new TouchPoint {TouchId = Hamstring, PctX = 0.58f, PctY = 0.67f, IsSelected = false, IsFrontBody = false, IsTextLeft = false  },
            new TouchPoint {TouchId = Hand, PctX = 0.71f, PctY = 0.48f, IsSelected = false, IsFrontBody = true, IsTextLeft = false  },
            new TouchPoint {TouchId = Hip, PctX = 0.39f, PctY = 0.49f, IsSelected = false, IsFrontBody = true, IsTextLeft = false  },
            new TouchPoint {TouchId = Knee, PctX = 0.38f, PctY = 0.73f, IsSelected = false, IsFrontBody = true, IsTextLeft = false  },
            new TouchPoint {TouchId = LowerBack, PctX = 0.53f, PctY = 0.38f, IsSelected = false, IsFrontBody = false, IsTextLeft = false  },
            new TouchPoint {TouchId = Neck, PctX = 0.51f, PctY = 0.14f, IsSelected = false, IsFrontBody = false, IsTextLeft = false  },
            new TouchPoint {TouchId = Shin, PctX = 0.62f, PctY = 0.86f, IsSelected = false, IsFrontBody = true, IsTextLeft = false  },
            new TouchPoint {TouchId = Shoulder, PctX = 0.60f, PctY = 0.20f, IsSelected = false, IsFrontBody = true, IsTextLeft = false  },
            new TouchPoint {TouchId = Stomach, PctX = 0.48f, PctY = 0.38f, IsSelected = false, IsFrontBody = true, IsTextLeft = true  },
            new TouchPoint {TouchId = Thigh, PctX = 0.62f, PctY = 0.61f, IsSelected = false, IsFrontBody = true, IsTextLeft = false  },
            new TouchPoint {TouchId = UpperBack, PctX = 0.53f, PctY = 0.25f, IsSelected = false, IsFrontBody = false, IsTextLeft = false  }
        };

        /// <summary>
        /// Handlers are hooked only when a machine is passed; the same instance is kept so the
        /// commands can fire its events and Dispose can unhook them.
        /// </summary>
        public BodyPainViewModel(BodyPainStateMachine stateMachine, BranelinCloudAPI branelinCloudApi)
            : base(branelinCloudApi)
        {
            if (stateMachine != null)
            {
                stateMachine.OnBodyPainFrontState += StateMachine_OnBodyPainFrontState;
                stateMachine.OnBodyPainBackState += StateMachine_OnBodyPainBackState;
                stateMachine.OnDoneState += StateMachine_OnDoneState;
                bodyPainStateMachine = stateMachine;
            }
        }

        /// <summary>
        /// Attaches the tap handler to the SVG control once.
        /// </summary>
        public void Init()
        {
            if (!initialized)
            {
                SvgControl.SetSkiaTouch(SvgControl_OnFrontBodyTappedEvent);
                initialized = true;
            }
        }

        /// <summary>
        /// A new Command is built on each read. On the back side the selections are saved
        /// synchronously before NextState is fired, so they are in SessionFeedback before the
        /// machine moves on; on the front side it only advances.
        /// </summary>
        public ICommand NextCommand
        {
            get
            {
                return new Xamarin.Forms.Command(async () =>
                {
                    if (currentState == BodyPainStateMachine.BodyPainState.BodyPainBackState)
                    {
                        SaveResults();
                    }
                    await bodyPainStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
                });
            }
        }

        /// <summary>
        /// From the back side it steps this machine back; from the front side it fires
        /// PreviousState on the PD&amp;EF machine resolved from the container, returning to its
        /// last question. In any other state it does nothing.
        /// </summary>
        public ICommand BackCommand
        {
            get
            {
                return new Xamarin.Forms.Command(async () =>
                {
                    if (currentState == BodyPainStateMachine.BodyPainState.BodyPainBackState)
                    {
                        await bodyPainStateMachine.SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState).ConfigureAwait(true);
                    }
                    else if (currentState == BodyPainStateMachine.BodyPainState.BodyPainFrontState)
                    {
                        //replay last PD&EF question
                        await AutoFacResolver.Resolve<PDEFStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.PreviousState).ConfigureAwait(true);
                    }
                });
            }
        }

        /// <summary>
        /// Set by the state handlers, not by the view.
        /// </summary>
        public bool IsFrontVisible
        {
            get => isFrontShowing;
            set => Set(ref isFrontShowing, value);
        }

        public bool IsBackVisible
        {
            get => isBackShowing;
            set => Set(ref isBackShowing, value);
        }

        public string BodyLabel
        {
            get => bodyLabel;
            set => Set(ref bodyLabel, value);
        }

        /// <summary>
        /// Always the front-side instruction text, whichever side is showing.
        /// </summary>
        public string Instructions => AppResources.PDEF_BodyFront_Instructions;

        public string BackButtonText => AppResources.PDEF_Body_Back;

        public string NextButtonText => AppResources.PDEF_Body_Next;

        /// <summary>
        /// Only Released actions are handled, so a press and release toggles a point once. The
        /// width and height checks keep the divisions below from dividing by zero. Example: a tap
        /// at (300, 480) on a 500×800 canvas gives pctX 0.6 and pctY 0.6, which on the front lands
        /// in the Thigh box (0.52–0.72, 0.58–0.64).
        /// </summary>
        void SvgControl_OnFrontBodyTappedEvent(object sender, SKTouchEventArgs e)
        {            
            // This line is weird, but the touch event can accidentally fire even when the body isn't showing. Need to test for this.
            if (e != null && e.ActionType == SKTouchAction.Released)
            {
                if( SvgControl.CanvasSize.Width > 0)
                {
                    if (SvgControl.CanvasSize.Height > 0)
                    {
                        float pctX = e.Location.X / SvgControl.CanvasSize.Width;
                        float pctY = e.Location.Y / SvgControl.CanvasSize.Height;

                        // Placeholder only; HitDetect replaces it with the matching list entry
                        // through the ref parameter.
                        TouchPoint touchPoint = new TouchPoint();

                        if (HitDetect(pctX, pctY, ref touchPoint))
                        {
                            // touchPoint refers to the entry in touchPoints itself, so the toggle
                            // persists for later redraws and for SaveResults.
                            touchPoint.IsSelected = !touchPoint.IsSelected;

                            // The old layer is removed before the new one is added, so each id has
                            // one circle whose colour matches the new state: red when selected,
                            // the theme blue otherwise.
                            SvgControl.RemoveCircleWithText(touchPoint.TouchId);

                            Layer circle = new Layer
                            {
                                CircleRadiusPct = HotSpotRadiusPct,
                                Color = touchPoint.IsSelected ? Color.Red.ToSKColor() : ((Color)App.Current.Resources["branelin_blue"]).ToSKColor(),
                                TextColor = Color.Black.ToSKColor(),
                                IsTextLeft = touchPoint.IsTextLeft,
                                LayerId = touchPoint.TouchId,
                                XPct = touchPoint.PctX,
                                YPct = touchPoint.PctY,
                                Text = GetPainPointLabel(touchPoint.TouchId),
                                TextFontSizePct = HotSpotTextFontSizePct                                
                            };

                            SvgControl.AddCircleWithText(circle);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses a box test rather than the circle radius: ±0.1 of the width horizontally and
        /// ±HotSpotTextFontSizePct vertically around each point. Points on the hidden side are
        /// skipped, and list order settles overlaps. Returns false and leaves touchPoint unchanged
        /// when nothing matches.
        /// </summary>
        bool HitDetect(float pctX, float pctY, ref TouchPoint touchPoint)
        {
            foreach( var tp in touchPoints)
            {
                if( (tp.IsFrontBody && isFrontShowing) ||
                    (!tp.IsFrontBody && isBackShowing)
                    )
                {
                    if (pctX > tp.PctX - 0.1f && pctX < tp.PctX + 0.1f &&
                        pctY > tp.PctY - HotSpotTextFontSizePct && pctY < tp.PctY + HotSpotTextFontSizePct)
                    {
                        touchPoint = tp;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Shows the front side and rebuilds its circles from each point's IsSelected, so earlier
        /// selections reappear; back-side circles are removed so they are not drawn over the front
        /// image.
        /// </summary>
        private void StateMachine_OnBodyPainFrontState(object sender, EventArgs e)
        {
            IsFrontVisible = true;
            IsBackVisible = false;
            BodyLabel = AppResources.Body_Front;

            currentState = BodyPainStateMachine.BodyPainState.BodyPainFrontState;

            SVGServices.LoadImageFromFile(SvgControl, "RenneDex.Graphics.BodyParts.Body.svg", (Xamarin.Forms.Color)App.Current.Resources["branelin_blue"]);
            // Called after the image is loaded; repeated calls do nothing thanks to the
            // initialized flag.
            Init();

            // add paint points
            foreach (var point in touchPoints)
            {
                // Front points get a fresh circle built from the same fields the tap handler uses.
                if(point.IsFrontBody)
                {
                    Layer circle = new Layer
                    {
                        CircleRadiusPct = HotSpotRadiusPct,
                        Color = point.IsSelected ? Color.Red.ToSKColor() : ((Color)App.Current.Resources["branelin_blue"]).ToSKColor(),
                        TextColor = Color.Black.ToSKColor(),
                        IsTextLeft = point.IsTextLeft,
                        LayerId = point.TouchId,
                        XPct = point.PctX, 
                        YPct = point.PctY,
                        Text = GetPainPointLabel(point.TouchId),
                        TextFontSizePct = HotSpotTextFontSizePct
                    };

                    SvgControl.AddCircleWithText(circle);
                }
                else
                {
                    SvgControl.RemoveCircleWithText(point.TouchId);
                }                
            }
        }

        /// <summary>
        /// Mirror of the front handler for the back image and back-side points. It does not call
        /// Init; the tap handler is attached by the front handler.
        /// </summary>
        private void StateMachine_OnBodyPainBackState(object sender, EventArgs e)
        {
            IsFrontVisible = false;
            IsBackVisible = true;
            BodyLabel = AppResources.Body_Back;

            currentState = BodyPainStateMachine.BodyPainState.BodyPainBackState;

            SVGServices.LoadImageFromFile(SvgControl, "RenneDex.Graphics.BodyParts.BodyBack.svg", (Xamarin.Forms.Color)App.Current.Resources["branelin_blue"]);

            // add paint points
            foreach (var point in touchPoints)
            {
                // Front circles are removed so only back-side hot spots show and can be drawn.
                if (point.IsFrontBody)
                {
                    SvgControl.RemoveCircleWithText(point.TouchId);
                }
                else
                {
                    Layer circle = new Layer
                    {
                        CircleRadiusPct = HotSpotRadiusPct,
                        Color = point.IsSelected ? Color.Red.ToSKColor() : ((Color)App.Current.Resources["branelin_blue"]).ToSKColor(),
                        TextColor = Color.Black.ToSKColor(),
                        IsTextLeft = point.IsTextLeft,
                        LayerId = point.TouchId,
                        XPct = point.PctX,
                        YPct = point.PctY,
                        Text = GetPainPointLabel(point.TouchId),
                        TextFontSizePct = HotSpotTextFontSizePct
                    };

                    SvgControl.AddCircleWithText(circle);
                }
            }
        }

        /// <summary>
        /// async void because it is an event handler; it fires NextState on the PD&amp;EF machine,
        /// handing control back to that flow once this one is done.
        /// </summary>
        private async void StateMachine_OnDoneState(object sender, EventArgs e)
        {
            await AutoFacResolver.Resolve<PDEFStateMachine>().SubMachineStates.Fire(NTAStateEnums.StateEvent.NextState).ConfigureAwait(true);
        }

        /// <summary>
        /// Maps a touch id to its localized label; an unknown id returns the empty string, so its
        /// circle gets no text.
        /// </summary>
        private string GetPainPointLabel(string id)
        {            
            switch (id)
            {
                case Head:
                    return AppResources.BodyPain_Head;
                case Ankle:
                    return AppResources.BodyPain_Ankle;
                case Calf:
                    return AppResources.BodyPain_Calf;
                case Chest:
                    return AppResources.BodyPain_Chest;
                case Elbow:
                    return AppResources.BodyPain_Elbow;
                case Foot:
                    return AppResources.BodyPain_Foot;
                case Hamstring:
                    return AppResources.BodyPain_Hamstring;
                case Hand:
                    return AppResources.BodyPain_Hand;
                case Hip:
                    return AppResources.BodyPain_Hip;
                case Knee:
                    return AppResources.BodyPain_Knee;
                case LowerBack:
                    return AppResources.BodyPain_LowerBack;
                case Neck:
                    return AppResources.BodyPain_Neck;
                case Shin:
                    return AppResources.BodyPain_Shin;
                case Shoulder:
                    return AppResources.BodyPain_Shoulder;
                case Stomach:
                    return AppResources.BodyPain_Stomach;
                case Thigh:
                    return AppResources.BodyPain_Thigh;
                case UpperBack:
                    return AppResources.BodyPain_UpperBack;   
                default:
                    return "";
            }
        }

        /// <summary>
        /// A class rather than a struct, so the reference HitDetect returns aliases the list entry
        /// and toggling it changes the stored state.
        /// </summary>
        class TouchPoint
        {
            public string TouchId { get; set; }
            public float PctX { get; set; }
            public float PctY { get; set; }
            public bool IsSelected { get; set; }
            public bool IsFrontBody { get; set; }
            public bool IsTextLeft { get; set; }
        }

        /// <summary>
        /// Copies each point's IsSelected into the matching SessionFeedback flag; Hand feeds
        /// PainWristHand. Every id looked up here appears once in touchPoints, so each First call
        /// finds its entry.
        /// </summary>
        void SaveResults()
        {
            SessionFeedback.PainHead = touchPoints.First(x => x.TouchId == Head).IsSelected;
            SessionFeedback.PainShoulder = touchPoints.First(x => x.TouchId == Shoulder).IsSelected;
            SessionFeedback.PainChest = touchPoints.First(x => x.TouchId == Chest).IsSelected;
            SessionFeedback.PainElbow = touchPoints.First(x => x.TouchId == Elbow).IsSelected;
            SessionFeedback.PainStomach = touchPoints.First(x => x.TouchId == Stomach).IsSelected;
            SessionFeedback.PainWristHand = touchPoints.First(x => x.TouchId == Hand).IsSelected;
            SessionFeedback.PainHip = touchPoints.First(x => x.TouchId == Hip).IsSelected;
            SessionFeedback.PainThigh = touchPoints.First(x => x.TouchId == Thigh).IsSelected;
            SessionFeedback.PainKnee = touchPoints.First(x => x.TouchId == Knee).IsSelected;
            SessionFeedback.PainShin = touchPoints.First(x => x.TouchId == Shin).IsSelected;
            SessionFeedback.PainAnkle = touchPoints.First(x => x.TouchId == Ankle).IsSelected;
            SessionFeedback.PainFoot = touchPoints.First(x => x.TouchId == Foot).IsSelected;
            SessionFeedback.PainNeck = touchPoints.First(x => x.TouchId == Neck).IsSelected;
            SessionFeedback.PainUpperBack = touchPoints.First(x => x.TouchId == UpperBack).IsSelected;
            SessionFeedback.PainLowerBack = touchPoints.First(x => x.TouchId == LowerBack).IsSelected;
            SessionFeedback.PainHamstring = touchPoints.First(x => x.TouchId == Hamstring).IsSelected;
            SessionFeedback.PainCalf = touchPoints.First(x => x.TouchId == Calf).IsSelected;
        }

        #region IDisposable Support
        /// <summary>
        /// Unhooks the three state-machine handlers and the tap handler so neither object keeps
        /// calling a disposed view model; with disposing false nothing is done.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (bodyPainStateMachine != null)
                {
                    bodyPainStateMachine.OnBodyPainFrontState -= StateMachine_OnBodyPainFrontState;
                    bodyPainStateMachine.OnBodyPainBackState -= StateMachine_OnBodyPainBackState;
                    bodyPainStateMachine.OnDoneState -= StateMachine_OnDoneState;
                }

                // The null-conditional call lets disposal proceed when SvgControl was never
                // assigned.
                SvgControl?.RemoveSkiaTouch(SvgControl_OnFrontBodyTappedEvent);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
