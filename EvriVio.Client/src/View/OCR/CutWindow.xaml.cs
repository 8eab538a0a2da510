/*
 * Lets the user pick a rectangle on a full-screen overlay, then saves that part of the screen as a
 * PNG and passes the file to the OCR edit window. The selection is the imgBorder element, placed
 * by its left/top margin inside imgGrid, and four mask grids around it are resized after every
 * change. Mouse presses set Action and mouseLocation, MouseMove reads both to draw a new
 * rectangle, resize from a handle or move the whole selection, and MouseUp resets Action and shows
 * the toolbar. Confirm hides the overlay parts, waits briefly on a pool thread, then captures on
 * the UI thread and closes.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Window = System.Windows.Window;
using EvriVio.Client.ViewModel.OCR;
using EvriVio.FontLogic.Utils;

namespace EvriVio.Client.View.OCR
{
    /// <summary>
    /// CutWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CutWindow : Window
    {
        private Cursor MouseCursor = Cursors.Arrow;
        /// <summary>
        /// Which edge or corner a resize works from; ResizePressed sets it from the handle pressed,
        /// the first window press sets RightDown, and None makes CalculatedArea return null.
        /// </summary>
        private MouseLocationEnum mouseLocation = MouseLocationEnum.None; 
        /// <summary>
        /// Start of the current gesture: for Drag it is the fixed corner of the new rectangle, for
        /// ImageDrag the press point subtracted from each later position.
        /// </summary>
        private Point _mouseDownPoint = new Point(0, 0);
        /// <summary>
        /// Top-left of the selection in imgGrid coordinates, refreshed when a move starts and on
        /// every CalculatedArea call.
        /// </summary>
        private Point _borderLocationPoint = new Point(0, 0);
        /// <summary>
        /// Set by the first press on the window; after that, window presses no longer start a new
        /// rectangle, and while it is false the toolbar stays hidden.
        /// </summary>
        private bool _hasCutImage = false;

        public CutWindow()
        {
            InitializeComponent();
        }

        #region 定义数据

        /// <summary>
        /// 鼠标动作
        /// </summary>
        private MouseActionEx Action { get; set; }

        #endregion

        /// <summary>
        /// 计算选中区域
        /// </summary>
        /// <param name="mouseLocation"></param>
        private RectangleAreaModel CalculatedArea(Point mouseLocation)
        {
            // The edges not being dragged stay put because each new size is measured against this
            // current origin and size. Example for Left: origin X=100, width 200, mouse X=80 gives
            // width 100-80+200=220 at X=80, so the right edge stays at 300.
            _borderLocationPoint = imgBorder.TransformToAncestor(imgGrid).Transform(new Point(0, 0));
            double width = imgBorder.ActualWidth;
            double height = imgBorder.ActualHeight;
            Point newPoint = new Point(0, 0);

            double newWidth = 0;
            double newHeight = 0;


            // Switches on the field, not the parameter of the same name; each case also sets the
            // matching resize cursor.
            switch (this.mouseLocation)
            {
                case MouseLocationEnum.Left:
                    Cursor = Cursors.SizeWE;
                    newWidth = _borderLocationPoint.X - mouseLocation.X + width;
                    newHeight = height;
                    newPoint = new Point(mouseLocation.X, _borderLocationPoint.Y);
                    break;
                case MouseLocationEnum.LeftUp:
                    Cursor = Cursors.SizeNWSE; 
                    newWidth = _borderLocationPoint.X - mouseLocation.X + width;
                    newHeight = _borderLocationPoint.Y - mouseLocation.Y + height;
                    newPoint = new Point(mouseLocation.X, mouseLocation.Y);
                    break;
                case MouseLocationEnum.LeftDown:
                    Cursor = Cursors.SizeNESW;
                    newWidth = _borderLocationPoint.X - mouseLocation.X + width;
                    // Height is measured down from the fixed top edge, so a mouse above that edge
                    // gives a negative height, which MouseMove rejects.
                    newHeight = mouseLocation.Y - _borderLocationPoint.Y;
                    newPoint = new Point(mouseLocation.X, _borderLocationPoint.Y);
                    break;
                case MouseLocationEnum.Up:
                    Cursor = Cursors.SizeNS;
                    newWidth = width;
                    newHeight = _borderLocationPoint.Y - mouseLocation.Y + height;
                    newPoint = new Point(_borderLocationPoint.X, mouseLocation.Y);
                    break;
                case MouseLocationEnum.Down:
                    Cursor = Cursors.SizeNS;
                    newWidth = width;
                    newHeight = mouseLocation.Y - _borderLocationPoint.Y;
                    newPoint = new Point(_borderLocationPoint.X, _borderLocationPoint.Y);
                    break;
                case MouseLocationEnum.Right:
                    Cursor = Cursors.SizeWE;
                    newWidth = mouseLocation.X - _borderLocationPoint.X;
                    newHeight = height;
                    newPoint = new Point(_borderLocationPoint.X, _borderLocationPoint.Y);
                    break;
                case MouseLocationEnum.RightUp:
                    Cursor = Cursors.SizeNESW;
                    newWidth = mouseLocation.X - _borderLocationPoint.X;
                    newHeight = _borderLocationPoint.Y - mouseLocation.Y + height;
                    newPoint = new Point(_borderLocationPoint.X, mouseLocation.Y);
                    break;
                case MouseLocationEnum.RightDown:
                    Cursor = Cursors.SizeNWSE;
                    newWidth = mouseLocation.X - _borderLocationPoint.X;
                    newHeight = mouseLocation.Y - _borderLocationPoint.Y;
                    newPoint = new Point(_borderLocationPoint.X, _borderLocationPoint.Y);
                    break;
                default:
                    // No handle chosen, so the caller skips the update.
                    return null;
            }

            return new RectangleAreaModel()
            {
                X = newPoint.X,
                Y = newPoint.Y,
                Width = newWidth,
                Height = newHeight
            };
        }

        /// <summary>
        /// 动作完成
        /// </summary>

        private void OperationOver()
        {
            // Action must be None before SetOperationStackStyle runs, since that method hides the
            // toolbar while any gesture is active.
            Action = MouseActionEx.None; //无动作
            Cursor = Cursors.Arrow; //恢复鼠标样式
            //显示选区操作框
            SetOperationStackStyle();
        }

        /// <summary>
        /// 设置遮罩层
        /// </summary>
        private void SetMaskGrid()
        {
            // Masks are placed from the selection's margin, which every handler keeps as its
            // position inside imgGrid.
            Point imgBorderPoint = new Point(imgBorder.Margin.Left, imgBorder.Margin.Top);
            //左侧遮罩层的位置和大小
            this.leftGrid.Width = imgBorderPoint.X;
            this.leftGrid.Height = imgGrid.ActualHeight;
            this.leftGrid.SetValue(MarginProperty, new Thickness(0, 0, 0, 0));
            //上方遮罩层的位置和大小
            this.topGrid.Width = imgBorder.Width;
            this.topGrid.Height = imgBorderPoint.Y;
            this.topGrid.SetValue(MarginProperty, new Thickness(imgBorderPoint.X, 0, 0, 0));
            //右方遮罩层的位置和大小
            double calWidth = imgGrid.ActualWidth - imgBorderPoint.X - imgBorder.Width;
            this.rightGrid.Width = calWidth > 0 ? calWidth : 0;
            this.rightGrid.Height = imgGrid.ActualHeight;
            this.rightGrid.SetValue(MarginProperty, new Thickness(imgBorderPoint.X + imgBorder.Width, 0, 0, 0));
            //下方遮罩层的位置和大小
            this.bottomGrid.Width = imgBorder.Width;
            double calDownHeight = imgGrid.ActualHeight - imgBorderPoint.Y - imgBorder.Height;
            this.bottomGrid.Height = calDownHeight > 0 ? calDownHeight : 0;
            // Top and bottom strips span only the selection's width, while the left and right
            // strips cover the full grid height, so the four do not overlap.
            this.bottomGrid.SetValue(MarginProperty, new Thickness(imgBorderPoint.X, imgBorderPoint.Y + imgBorder.Height, 0, 0));

        }

        /// <summary>
        /// 设置工具栏样式
        /// </summary>
        private void SetOperationStackStyle()
        {
            // No toolbar before a selection exists or while any gesture is in progress.
            if (!_hasCutImage)
            { stack.Visibility = Visibility.Collapsed; return; }
            if (Action != MouseActionEx.None)
            { stack.Visibility = Visibility.Collapsed; return; }
            Point mouseLocation = imgBorder.TransformToAncestor(imgGrid).Transform(new Point(0, 0));
            // When the toolbar would fall within 50 units of the window's bottom below the
            // selection, it is placed just inside the selection's top instead; in both cases its
            // left edge sits 93 units left of the selection's right edge.
            if (mouseLocation.Y + imgBorder.Height > this.Height - 50)
            {
                stack.SetValue(MarginProperty,
                new Thickness(mouseLocation.X + imgBorder.Width - 93, mouseLocation.Y + 10, 0, 0));
            }
            else
            {
                stack.SetValue(MarginProperty,
                new Thickness(mouseLocation.X + imgBorder.Width - 93, mouseLocation.Y + imgBorder.Height + 10
                    , 0, 0));
            }
            stack.Visibility = Visibility.Visible;
        }

        #region 鼠标按下

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only the first press creates a zero-size rectangle at the press point and drags
                // its bottom-right corner; later presses skip this block.
                if (!_hasCutImage)
                {
                    SetOperationStackStyle();
                    _mouseDownPoint = e.GetPosition(this);
                    imgBorder.SetValue(MarginProperty, new Thickness(_mouseDownPoint.X, _mouseDownPoint.Y, 0, 0));
                    imgBorder.Width = 0;
                    imgBorder.Height = 0;
                    Action = MouseActionEx.Drag;
                    mouseLocation = MouseLocationEnum.RightDown;
                    _hasCutImage = true;
                }

                // A brush with alpha 1 of 255 is nearly invisible but not null, so the selection
                // area still receives mouse presses for moving.
                imgBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#01FFFFFF"));
            }
            catch (Exception ex)
            {
                // Errors are only written to the console and the window stays open.
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// 八个控制点中任一点按下触发的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResizePressed(object sender, MouseButtonEventArgs e)
        {
            // Reset first so a press on an unknown element leaves None, which makes later moves do
            // nothing.
            mouseLocation = MouseLocationEnum.None; //初始化鼠标位置
            // The handle is identified by the name of the ellipse that received the press.
            var ellipse = e.OriginalSource as System.Windows.Shapes.Ellipse;
            switch (ellipse.Name)
            {
                case "R_Left":
                    mouseLocation = MouseLocationEnum.Left;
                    break;
                case "R_LeftUp":
                    mouseLocation = MouseLocationEnum.LeftUp;
                    break;
                case "R_Up":
                    mouseLocation = MouseLocationEnum.Up;
                    break;
                case "R_RightUp":
                    mouseLocation = MouseLocationEnum.RightUp;
                    break;
                case "R_Right":
                    mouseLocation = MouseLocationEnum.Right;
                    break;
                case "R_RightDown":
                    mouseLocation = MouseLocationEnum.RightDown;
                    break;
                case "R_Down":
                    mouseLocation = MouseLocationEnum.Down;
                    break;
                case "R_LeftDown":
                    mouseLocation = MouseLocationEnum.LeftDown;
                    break;
                default:
                    mouseLocation = MouseLocationEnum.None;
                    break;
            }
            SetOperationStackStyle();
            // DragMove sends later moves through CalculatedArea.
            Action = MouseActionEx.DragMove; //标识动作为移动
            _mouseDownPoint = imgBorder.TransformToAncestor(imgGrid).Transform(new Point(0, 0)); //新的选中的画布的原点位置
            imgBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#01FFFFFF"));

        }

        /// <summary>
        /// 鼠标在图片上按下时触发拖动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImgBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A move starts only when no other gesture is active, so a press already handled as a
            // new-rectangle drag or a resize is not replaced.
            if (Action != MouseActionEx.None)
                return;

            Action = MouseActionEx.ImageDrag;
            _mouseDownPoint = e.GetPosition(this); //获取鼠标在当前元素上的位置
            // Offsets during the move are added to this fixed snapshot rather than summed step by
            // step.
            _borderLocationPoint = imgBorder.TransformToAncestor(imgGrid).Transform(new Point(0, 0)); //选中区域左上角的位置
        }

        #endregion

        #region 鼠标放开

        /// <summary>
        /// Releasing any button ends the current gesture and shows the toolbar for the selection.
        /// </summary>
        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            OperationOver();
        }
        #endregion

        #region 鼠标移动
        /// <summary>
        /// 鼠标移动，经过控件鼠标仍处于按下合拖动状态时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Measured against imgGrid, the same space as the selection's margin and
                // CalculatedArea.
                var location = e.GetPosition(imgGrid); //获取鼠标当前点的位置
                switch (Action)
                {
                    case MouseActionEx.Drag:
                        // Rect built from two points puts its top-left at the smaller corner, so
                        // dragging up or left still works. Example: start (300,200), mouse
                        // (250,260) gives X=250, Y=200, width 50, height 60.
                        Rect newRec = new Rect(_mouseDownPoint, location);
                        imgBorder.Width = newRec.Width;
                        imgBorder.Height = newRec.Height;
                        imgBorder.SetValue(MarginProperty, new Thickness(newRec.X, newRec.Y, 0, 0));
                        SetMaskGrid();
                        break;

                    case MouseActionEx.DragMove:
                        double borWidth = imgBorder.ActualWidth;
                        double borHeight = imgBorder.ActualHeight;
                        RectangleAreaModel rectangleAreaModel = CalculatedArea(location);
                        if (rectangleAreaModel != null)
                        {
                            // A negative size means the mouse crossed the opposite edge; the move
                            // is ignored and the rectangle keeps its last size instead of
                            // flipping.
                            if (rectangleAreaModel.Width < 0) return;
                            if (rectangleAreaModel.Height < 0) return;
                            imgBorder.Width = rectangleAreaModel.Width;
                            imgBorder.Height = rectangleAreaModel.Height;
                            imgBorder.SetValue(MarginProperty,
                                               new Thickness(rectangleAreaModel.X, rectangleAreaModel.Y, 0, 0));
                            SetMaskGrid();
                        }
                        break;
                    case MouseActionEx.ImageDrag:
                        // Example: origin (100,100), pressed at (150,150), mouse now at (170,140)
                        // gives left 120, top 90.
                        double left = _borderLocationPoint.X + (location.X - _mouseDownPoint.X);
                        double top = _borderLocationPoint.Y + (location.Y - _mouseDownPoint.Y);
                        // Clamps keep the selection inside the grid; the far-edge checks run last,
                        // so they win when both apply.
                        if (left < 0) left = 0;
                        if (top < 0) top = 0;
                        if (left + imgBorder.ActualWidth > imgGrid.ActualWidth)
                            left = imgGrid.ActualWidth - imgBorder.ActualWidth;
                        if (top + imgBorder.ActualHeight > imgGrid.ActualHeight)
                            top = imgGrid.ActualHeight - imgBorder.ActualHeight;
                        imgBorder.SetValue(MarginProperty, new Thickness(left, top, 0, 0));
                        SetMaskGrid();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        #endregion

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        #region 窗体加载

        /// <summary>
        /// The window covers the whole virtual screen, across all monitors, starting at 0,0.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //机器可以显示的范围
            Height = System.Windows.Forms.SystemInformation.VirtualScreen.Height;
            Width = System.Windows.Forms.SystemInformation.VirtualScreen.Width;
            Left = 0; Top = 0;

            // A zero-size selection in the centre lets the masks cover the whole window until the
            // user draws.
            imgBorder.SetValue(MarginProperty, new Thickness(Width / 2, Height / 2, 0, 0));
            imgBorder.Width = 0;
            imgBorder.Height = 0;

            //操作选框 
            stack.Visibility = Visibility.Collapsed;
            //设定遮罩，触发遮罩层大小初始化
            SetMaskGrid();
        }
        #endregion

        #region Button事件

        /// <summary>
        /// 取消截图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            _hasCutImage = false;
            this.Close();
        }

        /// <summary>
        /// 确认截图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Selection background, border and toolbar are hidden so they are not in the captured
            // pixels.
            imgBorder.Background = System.Windows.Media.Brushes.Transparent;
            imgBorder.Visibility = Visibility.Hidden;
            stack.Visibility = Visibility.Hidden;

            //  创建一个线程:
            WaitCallback people = delegate(object a)
            {
                //线程前面要调用这个方法，取得当前线程方法的instance
                SynchronizationContext.SetSynchronizationContext(
                            new System.Windows.Threading.DispatcherSynchronizationContext(
                                Application.Current.Dispatcher));
                // Gives the window time to redraw without the hidden parts before the screen is
                // copied.
                Thread.Sleep(100);

                //采用线程同步上下文的方式进行传值
                SynchronizationContext.Current.Post(pl =>
                {
                    CutWindows();
                    Close();
                }, null);
            };

            ThreadPool.UnsafeQueueUserWorkItem(people, null);
        }

        /// <summary>
        /// 截图并保存到指定位置，打开OCRImageEditWindow界面
        /// </summary>
        private void CutWindows()
        {
            // The desktop Graphics is only read for its DPI, turning device-independent units into
            // pixels. Example: at 144 DPI a 200-unit-wide selection becomes 200*1.5=300 pixels.
            var graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
            // PointToScreen already returns screen pixels, so the origin needs no scaling.
            Point screenImgBorder = imgBorder.PointToScreen(new Point(0, 0));
            int width = Convert.ToInt32(imgBorder.ActualWidth * (graphics.DpiX / 96));
            int height = Convert.ToInt32(imgBorder.ActualHeight * (graphics.DpiX / 96));
            // An empty selection saves no file and opens no editor; Confirm still closes the
            // window afterwards.
            if (width <= 0 || height <= 0)
                return;
            var image = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(image))
            {
                // Copies the screen region starting at the selection's screen origin into the
                // bitmap at 0,0.
                g.CopyFromScreen((int)screenImgBorder.X, (int)screenImgBorder.Y, 0, 0, new System.Drawing.Size(width, height),
                        System.Drawing.CopyPixelOperation.SourceCopy);
            }
            // A new GUID per capture keeps each temp file name unique.
            String fileName = System.Guid.NewGuid().ToString();
            fileName = Path.Combine(LocalTemp.GetTempPath(), fileName + ".png");
            image.Save(fileName, ImageFormat.Png);

            // Only the saved file path is passed to the OCR edit window.
            OCRImageEditViewModel.ShowOCRImageEditWindow(fileName);

        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape closes without capturing, like Cancel.
            if (e.Key == Key.Escape)
                this.Close();
        }

        #endregion




    }
}
