// Stand-in for the Windows Phone 8 platform: Silverlight storyboards and animations. Plain: no
// timing engine runs; Begin puts each animation's end value on its target at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace System.Windows.Media.Animation
{
    public enum ClockState
    {
        Active = 0,
        Filling = 1,
        Stopped = 2,
    }

    public struct RepeatBehavior
    {
        public bool HasCount { get; set; }

        public double Count { get; set; }

        internal bool IsForever { get; private set; }

        public static RepeatBehavior Forever
        {
            get { return new RepeatBehavior { IsForever = true }; }
        }
    }

    public struct KeyTime
    {
        public TimeSpan TimeSpan { get; set; }
    }

    public class Timeline : DependencyObject
    {
        internal string TargetName;

        internal string TargetProperty;

        public Duration Duration { get; set; }

        public TimeSpan? BeginTime { get; set; }

        public bool AutoReverse { get; set; }

        public RepeatBehavior RepeatBehavior { get; set; }

        public event EventHandler Completed;

        /// <summary>
        /// The value the animation leaves on its target, or null when it ends on the base value.
        /// </summary>
        internal virtual double? EndValue
        {
            get { return null; }
        }

        internal void OnCompleted()
        {
            if (Completed != null)
            {
                Completed(this, EventArgs.Empty);
            }
        }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }

        public double? To { get; set; }

        internal override double? EndValue
        {
            get { return To; }
        }
    }

    public class EasingDoubleKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }

        public double Value { get; set; }
    }

    public class DoubleAnimationUsingKeyFrames : Timeline
    {
        public DoubleAnimationUsingKeyFrames()
        {
            KeyFrames = new List<EasingDoubleKeyFrame>();
        }

        public List<EasingDoubleKeyFrame> KeyFrames { get; private set; }

        internal override double? EndValue
        {
            get { return KeyFrames.Count > 0 ? KeyFrames[KeyFrames.Count - 1].Value : (double?)null; }
        }
    }

    public class Storyboard : Timeline
    {
        private ClockState state = ClockState.Stopped;

        public Storyboard()
        {
            Children = new List<Timeline>();
        }

        public List<Timeline> Children { get; private set; }

        public static void SetTargetName(Timeline element, string name)
        {
            element.TargetName = name;
        }

        /// <summary>
        /// A property name ("Opacity") or a path ("(UIElement.RenderTransform).(TranslateTransform.Y)").
        /// </summary>
        public static void SetTargetProperty(Timeline element, string path)
        {
            element.TargetProperty = path;
        }

        /// <summary>
        /// Sets each animation's end value on its target, found by name in the scope the storyboard
        /// was loaded in, then completes; repeating forever it stays active and never completes.
        /// </summary>
        public void Begin()
        {
            state = ClockState.Active;
            foreach (Timeline child in Children)
            {
                if (child.EndValue.HasValue)
                {
                    SetOnTarget(child, child.EndValue.Value);
                }
            }
            if (!RepeatBehavior.IsForever)
            {
                state = ClockState.Filling;
                OnCompleted();
            }
        }

        public void Stop()
        {
            state = ClockState.Stopped;
        }

        /// <summary>
        /// Nothing runs between Begin and the end here, so there is nothing to pause or resume.
        /// </summary>
        public void Pause()
        {
        }

        public void Resume()
        {
        }

        public ClockState GetCurrentState()
        {
            return state;
        }

        private void SetOnTarget(Timeline child, double value)
        {
            object target = null;
            if (NameScope == null || child.TargetName == null || !NameScope.TryGetValue(child.TargetName, out target))
            {
                throw new InvalidOperationException("Cannot resolve TargetName " + child.TargetName);
            }
            string[] path = Regex.Matches(child.TargetProperty, @"\([^)]*\)|[^.()]+").Select(m => m.Value.Trim('(', ')')).ToArray();
            for (int i = 0; i < path.Length; i++)
            {
                PropertyInfo property = XamlLoader.Property(target.GetType(), path[i].Substring(path[i].LastIndexOf('.') + 1));
                if (i < path.Length - 1)
                {
                    target = property.GetValue(target);
                }
                else
                {
                    property.SetValue(target, Convert.ChangeType(value, property.PropertyType));
                }
            }
        }
    }
}
