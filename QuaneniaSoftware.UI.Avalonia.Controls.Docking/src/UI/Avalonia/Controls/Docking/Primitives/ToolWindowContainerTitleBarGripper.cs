using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using QuaneniaSoftware.UI.Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives
{
    /// <summary>
    /// Renders a gripper grid used in a tool window container title bar.
    /// </summary>
    public class ToolWindowContainerTitleBarGripper : Decorator
    {
        // Fields
        private GeometryGroup? gripperGeometry;

        /// <summary>
        /// Identifies the <see cref="Foreground"/> attached property.
        /// </summary>
        /// <value>The identifier of the <see cref="Foreground"/> attached property.</value>
        public static readonly AttachedProperty<IBrush> ForegroundProperty = TextElement.ForegroundProperty.AddOwner<ToolWindowContainerTitleBarGripper>();

        /// <summary>
        /// Initializes the static instance of the <see cref="ToolWindowContainerTitleBarGripper"/> class.
        /// </summary>
        static ToolWindowContainerTitleBarGripper()
        {
            // A null default means nothing is drawn until a foreground is inherited or set,
            // because Render skips a null brush.
            TextElement.ForegroundProperty.OverrideDefaultValue(typeof(ToolWindowContainerTitleBarGripper), null);
            // Changing the foreground must trigger a redraw, since the dots are painted in Render
            // rather than by child visuals.
            Visual.AffectsRender<ToolWindowContainerTitleBarGripper>(TextElement.ForegroundProperty);
        }

        // Private

        /// <summary>
        /// Gets the gripper geometry.
        /// </summary>
        private GeometryGroup? GripperGeometry => gripperGeometry ??= new GeometryGroup
        {
            Children =
            {
                new RectangleGeometry(new Rect(0, 0, 1, 1)),
                new RectangleGeometry(new Rect(2, 2, 1, 1)),
                new RectangleGeometry(new Rect(0, 4, 1, 1))
            }
        };

        // Properties

        /// <summary>
        /// Gets or sets the brush used to draw the gripper dots.
        /// </summary>
        /// <value>The brush used to draw the gripper dots.</value>
        public IBrush Foreground
        {
            get => GetValue(ForegroundProperty);
            set => SetValue(ForegroundProperty, value);
        }

        /// <summary>
        /// When overridden in a derived class, participates in rendering operations that are directed by the layout system. The rendering instructions for this element are not used directly when this method is invoked, and are instead preserved for later asynchronous use by layout and drawing.
        /// </summary>
        /// <param name="context">The drawing context to use for visual operations.</param>
        public override void Render(DrawingContext context)
        {
            // The property is read once so the null check and the brush built below use the same
            // value.
            var foreground = Foreground;
            if (foreground is not null)
            {
                // A new brush is built on each render, so a foreground change is picked up without
                // caching; only the dot geometry is reused.
                var drawingBrush = new DrawingBrush(new GeometryDrawing
                {
                    Brush = foreground,
                    Geometry = GripperGeometry
                })
                {
                    // The three 1x1 dots sit at (0,0), (2,2) and (0,4) inside a 4x5 tile; tiling
                    // that cell gives a staggered dot grid, for example a 12x10 area holds 3x2
                    // tiles and so 18 dots.
                    TileMode = TileMode.Tile,
                    SourceRect = new RelativeRect(new Rect(0, 0, 4, 5), RelativeUnit.Absolute),
                    DestinationRect = new RelativeRect(new Rect(0, 0, 4, 5), RelativeUnit.Absolute)
                };
                // The fill covers the whole control from its own origin, so the grid always starts
                // at the top-left corner and is clipped at the far edges.
                context.DrawRectangle(drawingBrush, null, new Rect(Bounds.Size));
            }
        }
    }
}
