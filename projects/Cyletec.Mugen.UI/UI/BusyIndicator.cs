/*
 * AnimatedImage cycles through a list of ImageSource frames by running an Int32Animation over the
 * CurrentFrameIndex dependency property. The property's change callback swaps Source to the frame
 * at that index. The animation restarts from frame 0 when the list is replaced, when
 * FramesPerSecond changes, or when an NDIObservableCollection frame list raises CollectionChanged;
 * a change raised off the UI thread is marshalled to the dispatcher first. BusyIndicator is an
 * AnimatedImage that uses a static frame list, plays at 8 frames per second and uses high-quality
 * bitmap scaling.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Cyletec.NDI.UI;

namespace Cyletec.Mugen.UI
{
    /// <summary>
    /// 連続で再生するコントロール。
    /// ローディング表示、プログレス表示等に使われる。
    /// </summary>
    public class AnimatedImage : Image
    {
        /// <summary>
        /// 再生するイメージのリスト
        /// </summary>
        public IList SourceImages
        {
            get { return (IList)GetValue(SourceImagesProperty); }
            set { SetValue(SourceImagesProperty, value); }
        }
        public static readonly DependencyProperty SourceImagesProperty = DependencyProperty.Register(
            "SourceImages", typeof(IList), typeof(AnimatedImage),
            new UIPropertyMetadata(null, SourceImagesChanging));

        /// <summary>
        /// 再生イメージのリストが変更されたときに呼び出される。
        /// </summary>
        private static void SourceImagesChanging(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var busyIndicatorir = (sender as AnimatedImage);

            // 既存のコレクションからイベントを削除
            if (e.OldValue is NDIObservableCollection<ImageSource> oldImageSource)
            {
                // Unhooking the old list stops changes to a list that is no longer shown from
                // restarting the animation. Only NDIObservableCollection<ImageSource> lists are
                // watched, so changes to other IList types do not trigger a restart.
                oldImageSource.CollectionChanged -= busyIndicatorir.FrameCollection_CollectionChanged;
            }

            // 新しいコレクションにイベントを追加
            if (e.NewValue is NDIObservableCollection<ImageSource> newImageSource)
            {
                newImageSource.CollectionChanged += busyIndicatorir.FrameCollection_CollectionChanged;
            }

            //アニメーションを最初から開始
            busyIndicatorir.RestartAnimation();
        }

        /// <summary>
        /// 1秒間に再生するフレーム数
        /// </summary>
        public float FramesPerSecond
        {
            get { return (float)GetValue(FramesPerSecondProperty); }
            set { SetValue(FramesPerSecondProperty, value); }
        }

        /// <summary>
        /// <see cref="FramesPerSecond"/>
        /// </summary>
        public static readonly DependencyProperty FramesPerSecondProperty = DependencyProperty.Register(
            "FramesPerSecond", typeof(float), typeof(AnimatedImage),
            new UIPropertyMetadata(1.0f, FramesPerSecondChanging));

        /// <summary>
        /// 再生速度が変更されたときに呼び出される。
        /// </summary>
        private static void FramesPerSecondChanging(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Any change of speed restarts the cycle at frame 0.
            var busyIndicatorir = (sender as AnimatedImage);

            //アニメーションを最初から開始
            busyIndicatorir.RestartAnimation();
        }

        /// <summary>
        /// 再生中のフレームのインデックス
        /// </summary>
        public static readonly DependencyProperty CurrentFrameIndexProperty = DependencyProperty.Register(
            "CurrentFrameIndex", typeof(int), typeof(AnimatedImage),
            new UIPropertyMetadata(-1, CurrentFrameIndexChanging));

        /// <summary>
        /// 再生インデックスが進んだ時に呼び出される。
        /// </summary>
        private static void CurrentFrameIndexChanging(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var busyIndicatorir = (sender as AnimatedImage);
            // The index starts at -1, and it returns to that base value whenever the animation is
            // removed.
            var frameIndex = (int)e.NewValue;

            //表示するフレームを指定
            if (frameIndex >= 0)
            {
                // The animation runs from 0 up to Count, so the last tick equals Count. With 4
                // frames the values are 0 to 4, and 4 % 4 wraps back to frame 0. A negative index
                // leaves the current Source as it is.
                busyIndicatorir.Source = busyIndicatorir.SourceImages[frameIndex % busyIndicatorir.SourceImages.Count] as ImageSource;
            }
        }

        /// <summary>
        /// アニメーション
        /// </summary>
        private Int32Animation Animation { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="sourceImages">表示するイメージ群</param>
        public AnimatedImage(IList sourceImages)
        {
            // Assigning the list fires SourceImagesChanging, which subscribes to the list when it
            // is an NDIObservableCollection and starts the animation.
            SourceImages = sourceImages;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AnimatedImage()
        {
            // The default constructor starts with an empty observable list. Setting it subscribes
            // to the list, and since the list is empty no animation starts.
            SourceImages = new NDIObservableCollection<ImageSource>();
            // Allows the frame list to be changed off the UI thread, locked on the collection's
            // SyncRoot, which callers take while changing it.
            BindingOperations.EnableCollectionSynchronization(SourceImages, ((ICollection)SourceImages).SyncRoot);
        }

        /// <summary>
        /// イメージコレクション変更イベントハンドラ
        /// </summary>
        private void FrameCollection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            //アニメーションを最初から開始
            if (Dispatcher.CheckAccess())
            {
                // CollectionChanged can arrive on a worker thread, and BeginAnimation has to run
                // on the control's dispatcher thread.
                RestartAnimation();
            }
            else
            {
                // BeginInvoke queues the restart and returns at once, so the restart happens after
                // the change that raised the event.
                Dispatcher.BeginInvoke(new System.Action(RestartAnimation));
            }
        }

        /// <summary>
        /// アニメーションを最初から開始
        /// </summary>
        private void RestartAnimation()
        {
            //イメージ枚数がゼロなら何もしない
            if (SourceImages == null || SourceImages.Count == 0)
            {
                // Passing null removes the animation, so the index drops back to -1 and the last
                // frame stays on screen.
                this.BeginAnimation(AnimatedImage.CurrentFrameIndexProperty, null);
                return;
            }

            //1周する時間を計算
            var duration = new System.TimeSpan(0, 0, 0, 0, (int)(((float)SourceImages.Count / FramesPerSecond) * 1000));

            //フレームごとのインデックスをアニメーション
            Animation = new Int32Animation(0, SourceImages.Count, new Duration(duration));
            // One cycle lasts Count / FramesPerSecond seconds. For example, 12 frames at 8 frames
            // per second give 1500 ms, and the cycle then repeats without end.
            Animation.RepeatBehavior = RepeatBehavior.Forever;
            // Starting a new animation on the property replaces the one already running, so
            // repeated restarts do not stack.
            this.BeginAnimation(AnimatedImage.CurrentFrameIndexProperty, Animation);
        }
    }

    /// <summary>
    /// ローディングインジケータコントローラ
    /// </summary>
    public class BusyIndicator : AnimatedImage
    {
        /// <summary>
        /// デフォルトのFPS
        /// </summary>
        private const int DefaultFramesPerSecond = 8;

        /// <summary>
        /// デフォルトの横幅
        /// </summary>
        private const int DefaultWidth = 130;

        /// <summary>
        /// デフォルトの再生するイメージ群
        /// </summary>
        private static readonly IList _images;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BusyIndicator() : base(_images)
        {
            // Setting this property fires FramesPerSecondChanging, which restarts the animation at
            // the new speed.
            FramesPerSecond = DefaultFramesPerSecond;
            // High-quality scaling keeps the frames smooth when they are drawn at a size different
            // from their own.
            this.SetValue(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.HighQuality);
        }
    }
}
