/*
 * Plays a list of images as a looping animation: WPF animates an integer frame index, and the
 * Image's Source is swapped each time that index changes. Editing the frame list, replacing it or
 * changing the frame rate all end in RestartAnimation, which builds a new Int32Animation sized to
 * the current frame count. The CurrentFrameIndex callback then picks the frame. Only an
 * ObservableCollection<ImageSource> is watched for edits, so any other IList is picked up only
 * when the whole property is set again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Cyletec.Mugen.ui
{
    /// <summary>
    /// Animates a series of images, similar to a video. Inherits from Image for convenience.
    /// Based on: https://stackoverflow.com/questions/9973210/wpf-animation-inside-image
    /// </summary>
    class AnimatedImage : Image
    {
        public IList SourceImages
        {
            get { return (IList)GetValue(SourceImagesProperty); }
            set { SetValue(SourceImagesProperty, value); }
        }

        public static readonly DependencyProperty SourceImagesProperty = DependencyProperty.Register("SourceImages",
          typeof(IList), typeof(AnimatedImage), new UIPropertyMetadata(null, SourceImagesChanging));

        private static void SourceImagesChanging(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AnimatedImage control = sender as AnimatedImage;

            // Unhooking the old collection first stops a replaced list from restarting this
            // control when it is edited later.
            ObservableCollection<ImageSource> oldCollection = e.OldValue as ObservableCollection<ImageSource>;
            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= control.FrameCollection_CollectionChanged;
            }

            ObservableCollection<ImageSource> newCollection = e.NewValue as ObservableCollection<ImageSource>;
            if (newCollection != null)
            {
                newCollection.CollectionChanged += control.FrameCollection_CollectionChanged;
            }
            control.RestartAnimation();
        }

        public float FramesPerSecond
        {
            get { return (float)GetValue(FramesPerSecondProperty); }
            set { SetValue(FramesPerSecondProperty, value); }
        }

        public static readonly DependencyProperty FramesPerSecondProperty = DependencyProperty.Register("FramesPerSecond",
          typeof(float), typeof(AnimatedImage), new UIPropertyMetadata(1.0f, FramesPerSecondChanging));

        private static void FramesPerSecondChanging(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AnimatedImage control = sender as AnimatedImage;
            control.RestartAnimation();
        }

        private Int32Animation Animation { get; set; }

        /// <summary>
        /// In the shown code only the animation changes this index, and its non-animated value of
        /// -1 means no frame has been chosen.
        /// </summary>
        public static readonly DependencyProperty CurrentFrameIndexProperty = DependencyProperty.Register("CurrentFrameIndex",
          typeof(int), typeof(AnimatedImage), new UIPropertyMetadata(-1, CurrentFrameIndexChanging));

        private static void CurrentFrameIndexChanging(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AnimatedImage control = sender as AnimatedImage;

            int frameIndex = (int)e.NewValue;
            // Negative indexes leave the current Source as it is, including the -1 the property
            // falls back to when the animation is removed. The modulo maps the animation's end
            // value, which equals Count, back to frame 0.
            if (frameIndex >= 0)
            {
                control.Source = control.SourceImages[frameIndex % control.SourceImages.Count] as ImageSource;
            }
        }

        public AnimatedImage()
        {
            SourceImages = new ObservableCollection<ImageSource>();
            // Lets the frame collection be changed from other threads while bindings read it; the
            // lock object is the collection's SyncRoot, which callers take while changing it.
            BindingOperations.EnableCollectionSynchronization(SourceImages, ((ICollection)SourceImages).SyncRoot);
        }

        private void FrameCollection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Because the constructor allows cross-thread access to the collection,
            // CollectionChanged may arrive on a worker thread, so the restart is queued onto the
            // UI thread when needed.
            if (Dispatcher.CheckAccess())
                RestartAnimation();
            else
                Dispatcher.BeginInvoke(new Action(RestartAnimation));
        }

        private void RestartAnimation()
        {
            // With no frames, removing the animation returns the index to its base value, so no
            // further frames are picked.
            if (SourceImages == null || SourceImages.Count == 0)
            {
                BeginAnimation(CurrentFrameIndexProperty, null);
                return;
            }

            // Calculate total length of the animation and is spans durring every
            // frame that has been setted.
            TimeSpan duration = new TimeSpan(0, 0, 0, 0, (int)(((float)SourceImages.Count / FramesPerSecond) * 1000.0f));
            // Example: 4 frames at 2 fps give 4 / 2 * 1000 = 2000 ms, and the index runs from 0 to
            // 4 over that time, so each frame shows for about 500 ms before the loop repeats.
            Animation = new Int32Animation(0, SourceImages.Count, new Duration(duration));
            Animation.RepeatBehavior = RepeatBehavior.Forever;

            // Starting a new animation on the property replaces the running one, so repeated
            // restarts do not stack.
            BeginAnimation(CurrentFrameIndexProperty, Animation);
        }
    }
}
