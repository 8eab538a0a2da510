/*
 * Lets the user mark a rectangular region of an image and sends the cropped pixels to the view
 * model for text recognition. An image path arrives through the messenger and goes to Init, which
 * fits the image into imgGrid, places the selection border (imgBorder) and lays four mask grids
 * around it. Mouse handlers then resize the border through its handle rectangles, move the border
 * or pan the image, while zoom, wheel and rotate change the image's size, margin and source.
 * Begin_Click turns the border's position into source-pixel coordinates, writes the crop to a temp
 * file, locks the editor and calls vm.ImageOCR. The view model's OnResult code comes back through
 * ResultSet, which unlocks the editor for codes -1 and 0.
 */
using EvriVio.Client.Controls;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using EvriVio.Client.ViewModel.OCR;
using EvriVio.FontLogic.Utils;
using EvriVio.GeneralTools;
using System.IO;
using EvriVio.Client.Entity;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using EvriVio.Client.UIInteraction;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Path = System.IO.Path;

namespace EvriVio.Client.View.OCR
{
    /// <summary>
    /// OCRImageEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OCRImageEditWindow : Window
    {
        /// <summary>
        /// Hooks the view model's result event and registers two messenger handlers. Both
        /// registrations are removed in OnClosing.
        /// </summary>
        public OCRImageEditWindow()
        {
            InitializeComponent();
            vm = new OCRImageEditViewModel();
            DataContext = vm;
            // The result code goes through ResultSet, which moves the UI work onto the application
            // dispatcher.
            vm.OnResult += (resultCode) =>
            {
                ResultSet(resultCode);
            };
            // Import_Click also sends this token, so choosing a new image from inside the window
            // restarts editing through Init(string).
            Messenger.Default.Register<string>(this, MessageToken.OCRImageEdit,
            (imagepath) =>
            {
                Init(imagepath);
            });
            Messenger.Default.Register<object>(this, MessageToken.OCRImageEditClose,
            (sender) =>
            {
                this.Close();
            });
        }
        /// <summary>
        /// Created in the constructor and used as DataContext; it holds the base image path
        /// (EditBaseImage) and runs recognition.
        /// </summary>
        OCRImageEditViewModel vm = null;
        #region 方法

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // Resets zoom and rotation count, and reloads from vm.EditBaseImage rather than the
            // current rotated file. Reset_Click relies on this to undo zoom, pan, rotation and
            // border changes.
            _scale = 1;
            sourceImage.RenderTransformOrigin = new Point(0.5, 0.5);
            _rotateTimes = 0;
            _outCutImagePath = vm.EditBaseImage;
            sourceImage.RenderTransform = group;
            try
            {
                // Fits the image inside imgGrid while keeping its aspect ratio. Example: a 600x400
                // grid (ratio 1.5) and a 1200x600 image (ratio 2): 1.5 < 2, so the width becomes
                // 600 and the height 300, and the centring margin below is (0, 50).
                BitmapImage bitmap = ImageCache.GetImageFromLocalPath(_outCutImagePath);
                sourceImage.Source = bitmap;
                double imgRatio = bitmap.Width / bitmap.Height;
                //图片宽高比小于图层宽高比
                if ((float)imgGrid.ActualWidth / imgGrid.ActualHeight < imgRatio)
                {
                    sourceImage.Width = _imageBaseWidth = imgGrid.ActualWidth;
                    sourceImage.Height = _imageBaseHeight = _imageBaseWidth / imgRatio;
                }
                else
                {
                    sourceImage.Height = _imageBaseHeight = imgGrid.ActualHeight;
                    sourceImage.Width = _imageBaseWidth = _imageBaseHeight * imgRatio;
                }
                _imageBaseLocation = new Point((imgGrid.ActualWidth - _imageBaseWidth) / 2, (imgGrid.ActualHeight - _imageBaseHeight) / 2);
                sourceImage.Margin = new Thickness(_imageBaseLocation.X, _imageBaseLocation.Y, 0, 0);
              
                // The border starts at 310x120. If the fitted image is shorter than that, the
                // border takes the image height and aligns to its top. Otherwise, if the image is
                // narrower, the border takes the image width and aligns to its left. The height
                // test comes first, so when both are smaller only the height is adjusted.
                imgBorder.Width = 310;
                imgBorder.Height = 120;
                if (_imageBaseHeight < imgBorder.Height)
                {
                    imgBorder.Height = _imageBaseHeight;
                    imgBorder.Margin = new Thickness(imgBorder.Margin.Left, _imageBaseLocation.Y, 0, 0);
                }
                else if (_imageBaseWidth < imgBorder.Width)
                {
                    imgBorder.Width = _imageBaseWidth;
                    imgBorder.Margin = new Thickness(_imageBaseLocation.X, imgBorder.Margin.Top, 0, 0);
                }
                else
                {
                    imgBorder.Margin = new Thickness(196, 100, 0, 0);
                }
                //等布局更新后再设置遮罩和选择框位置
                WaitCallback callback = new WaitCallback((a) =>
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(
                        new System.Windows.Threading.DispatcherSynchronizationContext(
                            App.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post((pl) =>
                    {
                        SetMaskGrid();
                        _borderDragLocation = imgBorder.TransformToAncestor(imgGrid).Transform(new Point(0, 0));
                    }, null);
                });
                ThreadPool.UnsafeQueueUserWorkItem(callback, null);
                // _scale is 1 at this point, so zoom-out starts disabled and zoom-in enabled.
                SetScalingButtonState();
            }
            catch (Exception ex)
            {
                // Any failure while loading or fitting is logged, shown to the user, and closes
                // the window.
                LoggerHelper.WriteError(ex.ToString(), "图片初始化失败", "图片编辑", ErrorLevel.general, FontPlusUser.GetInstance().Token, "");
                TransparentMessageBox.Show("图片初始化失败", TransparentMessageBox.TranparentBoxType.Warn, 2000, this, 45, 0);
                this.Close();
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="imagepath">图片路径</param>
        private void Init(string imagepath)
        {
            // Stored before Init runs, because Init reads the path back from vm.EditBaseImage.
            vm.EditBaseImage = imagepath;
            FontPlusUser.GetInstance().FontOCRStatus = 0;
            // Unlocks the handles and buttons, in case a previous recognition left them locked.
            ButtonEnabled(true);
            //重新初始化vm
            vm.Clear();
            //切换图片初始化
            Init();
        }

        /// <summary>
        /// 识别结果
        /// </summary>
        /// <param name="resultcode">识别结果代码</param>
        private void ResultSet(int resultcode)
        {
            // The handling thread is not known, so the work is routed through the thread pool and
            // posted to App.Current.Dispatcher before any control is touched.
            WaitCallback callback = new WaitCallback((a) =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(
                    new System.Windows.Threading.DispatcherSynchronizationContext(
                        App.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post((pl) =>
                {
                    switch (resultcode)
                    {
                        // For -1 and 0 a warning is shown and the editor is unlocked, so the user
                        // can choose a new region. For 1 and any other code the controls stay
                        // locked as Begin_Click left them.
                        case -1:
                            TransparentMessageBox.Show("识别失败，请重试", TransparentMessageBox.TranparentBoxType.Warn, 2000, this, 45, 0);
                            //识别结果不理想 重新选择图片
                            ButtonEnabled(true);
                            break;
                        case 0://未检测到文字
                            TransparentMessageBox.Show("未检测到文字，请重新选择识别区域", TransparentMessageBox.TranparentBoxType.Warn, 2000, this, 45, 0);
                            //识别结果为空
                            ButtonEnabled(true);
                            break;
                        case 1:
                            break;
                    }
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(callback, null);
        }


        /// <summary>
        /// 关闭时消息注销
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Window_Loaded sent ShowWindowMask true; sending false here pairs with it.
            // Unregistering both message types keeps the messenger from calling into the closed
            // window.
            if (vm != null)
                vm.Close();

            Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);
            Messenger.Default.Unregister<string>(this);
            Messenger.Default.Unregister<object>(this);
            // Hands the application's active-window reference back to the main window, undoing the
            // assignment in Window_Loaded.
            App.ActiveWindow = App.MainWindow;
        }

        /// <summary>
        /// 关闭按钮事件
        /// </summary>
        /// <param name="sender">事件触发者</param>
        /// <param name="e">路由事件参数</param>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Goes through OnClosing, so the view model is closed and the messenger handlers are
            // removed.
            this.Close();
        }

        #endregion

        #region 移动窗体调整范围事件

        /// <summary>
        /// 选择框的动作
        /// </summary>
        MouseActionEx Action { set; get; }

        /// <summary>
        /// 记录鼠标按下位置
        /// </summary>
        Point mouseDownPoint;
        //记录鼠标按下时选择框的位置
        Point _borderDragLocation;
        //记录鼠标按下时Image的位置
        Point _imageDragLocation;
        //Image原始位置
        Point _imageBaseLocation;
        /// <summary>
        /// 窗体鼠标按下事件
        /// </summary>
        /// <param name="sender">事件触发者</param>
        /// <param name="e">路由事件参数</param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The window is dragged only when no selection action is active, so a press that
            // started a resize, border move or image pan does not also move the window.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Action == MouseActionEx.None)
                {
                    DragMove();
                }
            }
        }

        /// <summary>
        /// 窗体加载事件
        /// </summary>
        /// <param name="sender">事件触发者</param>
        /// <param name="e">路由事件参数</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Pairs with the ShowWindowMask false sent in OnClosing.
            Messenger.Default.Send<bool>(true, MessageToken.ShowWindowMask);
            App.ActiveWindow = this;
        }

        /// <summary>
        /// 鼠标在什么位置
        /// </summary>
        private MouseLocationEnum mouseLocation = MouseLocationEnum.None;

        /// <summary>
        /// 鼠标样式
        /// </summary>
        Cursor MouseCursor = Cursors.Arrow;

        /// <summary>
        /// 根据鼠标位置计算要设置边框的大小
        /// </summary>
        /// <param name="mouseLocation">鼠标当前位置</param>
        /// <param name="IsRectangle">是否为正方形</param>
        /// <returns></returns>
        private RectangleAreaModel CalculatedArea(Point mouseLocation, bool IsRectangle)
        {
            // Returns the new border rectangle in imgGrid coordinates, keeping the edge opposite
            // the dragged handle fixed, and also sets a matching resize cursor. The switch reads
            // the field this.mouseLocation (the pressed handle); the parameter of the same name is
            // the current pointer position. Example: border at (100,50) sized 200x100, Left
            // handle, pointer X = 80: width = 100 - 80 + 200 = 220 and X = 80, so the right edge
            // stays at 300.
            Point _borderLocation = imgBorder.TransformToAncestor(imgGrid).Transform(new Point(0, 0));
            var borderWidth = imgBorder.ActualWidth;
            var borderHeight = imgBorder.ActualHeight;
            Point m_Point = new Point(0, 0);
            double _width = 0;
            double _height = 0;
            switch (this.mouseLocation)
            {
                case MouseLocationEnum.Left:
                    {
                        this.Cursor = Cursors.SizeWE;
                        _width = _borderLocation.X - mouseLocation.X + borderWidth;
                        _height = borderHeight;
                        m_Point = new Point(mouseLocation.X, _borderLocation.Y);
                        break;
                    }
                case MouseLocationEnum.LeftUp:
                    {
                        this.Cursor = Cursors.SizeNWSE;
                        _width = _borderLocation.X - mouseLocation.X + borderWidth;
                        _height = _borderLocation.Y - mouseLocation.Y + borderHeight;
                        m_Point = new Point(mouseLocation.X, mouseLocation.Y);
                        break;
                    }
                case MouseLocationEnum.LeftDown:
                    {
                        this.Cursor = Cursors.SizeNESW;
                        _width = _borderLocation.X - mouseLocation.X + borderWidth;
                        // Bottom-edge handles keep the top fixed: the height is the distance from
                        // the border's top to the pointer.
                        _height = mouseLocation.Y - _borderLocation.Y;
                        m_Point = new Point(mouseLocation.X, _borderLocation.Y);
                        break;
                    }
                case MouseLocationEnum.Up:
                    {
                        this.Cursor = Cursors.SizeNS;
                        _width = borderWidth;
                        _height = _borderLocation.Y - mouseLocation.Y + borderHeight;
                        m_Point = new Point(_borderLocation.X, mouseLocation.Y);
                        break;
                    }
                case MouseLocationEnum.Down:
                    {
                        this.Cursor = Cursors.SizeNS;
                        _width = borderWidth;
                        _height = mouseLocation.Y - _borderLocation.Y;
                        m_Point = new Point(_borderLocation.X, _borderLocation.Y);
                        break;
                    }
                case MouseLocationEnum.Right:
                    {
                        this.Cursor = Cursors.SizeWE;
                        // Right-side handles keep the left edge fixed: the width is the distance
                        // from the border's left to the pointer.
                        _width = mouseLocation.X - _borderLocation.X;
                        _height = borderHeight;
                        m_Point = new Point(_borderLocation.X, _borderLocation.Y);
                        break;
                    }
                case MouseLocationEnum.RightUp:
                    {
                        this.Cursor = Cursors.SizeNESW;
                        _width = mouseLocation.X - _borderLocation.X;
                        _height = _borderLocation.Y - mouseLocation.Y + borderHeight;
                        m_Point = new Point(_borderLocation.X, mouseLocation.Y);
                        break;
                    }
                case MouseLocationEnum.RightDown:
                    {
                        this.Cursor = Cursors.SizeNWSE;
                        _width = mouseLocation.X - _borderLocation.X;
                        _height = mouseLocation.Y - _borderLocation.Y;
                        m_Point = new Point(_borderLocation.X, _borderLocation.Y);
                        break;
                    }
                // No handle was pressed (mouseLocation None), so the caller gets null and leaves
                // the border unchanged.
                default:
                    return null;
            }
            return new RectangleAreaModel() { X = m_Point.X, Y = m_Point.Y, Width = _width, Height = _height };
        }

        /// <summary>
        /// Covers imgGrid outside the border with four grids. Left and right span the full height;
        /// top and bottom span only the border's width and sit between them. Positions come from
        /// imgBorder.Margin, so this works only while the border is placed by its top-left margin,
        /// as every handler here does.
        /// </summary>
        private void SetMaskGrid()
        {
            //获取区域边框x，y坐标
            Point _borderLocation = new Point(imgBorder.Margin.Left, imgBorder.Margin.Top);

            leftGrid.Width = _borderLocation.X;//区域边框左侧宽
            leftGrid.Height = imgGrid.ActualHeight;
            leftGrid.Margin = new Thickness(0, 0, 0, 0);

            topGrid.Width = (imgBorder.Width);//区域边框上方高
            topGrid.Height = _borderLocation.Y;
            topGrid.Margin = new Thickness(_borderLocation.X, 0, 0, 0);

            // Example: grid 700 wide, border at X = 196 with width 310: the right mask is 194 wide
            // and starts at 506. A border touching or passing the grid's edge gives 0 rather than
            // a negative width.
            double rightGridWidth = imgGrid.ActualWidth - _borderLocation.X - imgBorder.Width;
            rightGrid.Width = rightGridWidth > 0 ? rightGridWidth : 0;//区域边框右侧宽
            rightGrid.Height = imgGrid.ActualHeight;
            rightGrid.Margin = new Thickness(_borderLocation.X + imgBorder.Width, 0, 0, 0);

            bottomGrid.Width = (imgBorder.Width);//区域边框下方高
            double bottomGridHeight = imgGrid.ActualHeight - _borderLocation.Y - imgBorder.Height;
            bottomGrid.Height = bottomGridHeight > 0 ? bottomGridHeight : 0;
            bottomGrid.Margin = new Thickness(_borderLocation.X, _borderLocation.Y + imgBorder.Height, 0, 0);
        }

        /// <summary>
        /// Takes the border's centre as a fraction of imgGrid's size and uses it as the image's
        /// RenderTransformOrigin. Example: centre (350,200) in a 700x400 grid gives (0.5,0.5).
        /// </summary>
        private void SetCenter()
        {
            Point _borderLocation1 = imgBorder.TransformToAncestor(imgGrid).Transform(new Point(0, 0));
            double mousecenterX = (_borderLocation1.X + imgBorder.ActualWidth / 2) / imgGrid.ActualWidth;
            double mousecenterY = (_borderLocation1.Y + imgBorder.ActualHeight / 2) / imgGrid.ActualHeight;
            sourceImage.RenderTransformOrigin = new Point(mousecenterX, mousecenterY);
        }

        /// <summary>
        /// 鼠标按下
        /// </summary>
        /// <param name="sender">事件触发者</param>
        /// <param name="e">路由事件参数</param>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Ignored while recognition has the editor locked.
            if (_islocked) return;
            try
            {
                mouseLocation = MouseLocationEnum.None;
                // Only an exact Rectangle counts as a handle hit. A rectangle with an unlisted
                // name still sets Action to Drag but leaves mouseLocation None, so CalculatedArea
                // returns null and no resize happens. Resizing uses the absolute pointer position,
                // so mouseDownPoint is not recorded in this branch.
                if (e.OriginalSource.GetType() == typeof(Rectangle))
                {
                    var temp = e.OriginalSource as Rectangle;
                    switch (temp.Name)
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
                    Action = MouseActionEx.Drag;
                }
                else
                {
                    //记录鼠标位置
                    mouseDownPoint = e.GetPosition(imgGrid);
                    // The border test comes before the image test, so a press inside the border
                    // moves the border even when the image lies underneath. The test uses the
                    // border position cached at the last release or Init, with strict bounds. A
                    // press outside both leaves Action as it was, normally None after the last
                    // release.
                    _imageBaseLocation = sourceImage.TransformToAncestor(imgGrid).Transform(new Point(0, 0));
                    //是否在边框内
                    if (_borderDragLocation.X < mouseDownPoint.X &&
                    mouseDownPoint.X < _borderDragLocation.X + imgBorder.ActualWidth
                    && _borderDragLocation.Y < mouseDownPoint.Y &&
                    mouseDownPoint.Y < _borderDragLocation.Y + imgBorder.ActualHeight)
                    {
                        //选择框的位置
                        _borderDragLocation = imgBorder.TransformToAncestor(imgGrid).Transform(new Point(0, 0));
                        Action = MouseActionEx.DragMove;
                    }//是否在Image内
                    else if (mouseDownPoint.X > _imageBaseLocation.X && mouseDownPoint.X < _imageBaseLocation.X + sourceImage.ActualWidth &&
                    mouseDownPoint.Y > _imageBaseLocation.Y && mouseDownPoint.Y < _imageBaseLocation.Y + sourceImage.ActualHeight)
                    {
                        //记录图片坐标
                        _imageDragLocation = sourceImage.TransformToAncestor(imgGrid).Transform(new Point(0, 0));
                        Action = MouseActionEx.ImageDrag;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

        }

        /// <summary>
        /// 鼠标释放
        /// </summary>
        /// <param name="sender">事件触发者</param>
        /// <param name="e">路由事件参数</param>
        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends any action and re-caches the border position, so the next press tests against
            // where the border now is.
            Action = MouseActionEx.None;
            this.Cursor = Cursors.Arrow;
            _borderDragLocation = imgBorder.TransformToAncestor(imgGrid).Transform(new Point(0, 0));
        }

        /// <summary>
        /// 鼠标移动
        /// </summary>
        /// <param name="sender">事件触发者</param>
        /// <param name="e">路由事件参数</param>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Ignored while locked, like the mouse-down handler.
            if (_islocked) return;
            try
            {
                var location = e.GetPosition(imgGrid);
                if (Action == MouseActionEx.Drag)
                {
                    // MouseCursor is Arrow here; CalculatedArea immediately replaces it with the
                    // resize cursor for the active handle.
                    this.Cursor = MouseCursor;
                    double startPointX = imgBorder.ActualWidth;
                    double startPointY = imgBorder.ActualHeight;
                    var rectangleModel = CalculatedArea(location, false);
                    if (rectangleModel != null)
                    {
                        // Invalid moves are dropped rather than clamped, so the border keeps its
                        // last valid size. Example: a border 40 wide dragged by its Right handle
                        // until the width would be 25 is rejected because 25 < 30. The same
                        // happens for any rectangle that would leave imgGrid.
                        if (rectangleModel.Width < 30 || rectangleModel.Height < 30) return;
                        if (rectangleModel.X < 0 || rectangleModel.Y < 0 || rectangleModel.X + rectangleModel.Width > imgGrid.ActualWidth || rectangleModel.Y + rectangleModel.Height > imgGrid.ActualHeight) return;

                        imgBorder.Width = rectangleModel.Width;
                        imgBorder.Height = rectangleModel.Height;
                        imgBorder.Margin = new Thickness(rectangleModel.X, rectangleModel.Y, 0, 0);
                        SetMaskGrid();
                    }
                }
                else if (Action == MouseActionEx.DragMove)
                {
                    this.Cursor = Cursors.Hand;
                    // New position = border position at press + pointer offset since press.
                    // Example: border at (100,50), press at (150,80), pointer now at (130,90)
                    // gives (80,60). The result is then clamped so the border stays fully inside
                    // imgGrid.
                    double borderx = _borderDragLocation.X + (location.X - mouseDownPoint.X);
                    double bordery = _borderDragLocation.Y + (location.Y - mouseDownPoint.Y);

                    if (borderx < 0) borderx = 0;
                    if (bordery < 0) bordery = 0;
                    if (borderx + imgBorder.ActualWidth > imgGrid.ActualWidth) borderx = imgGrid.ActualWidth - imgBorder.ActualWidth;
                    if (bordery + imgBorder.ActualHeight > imgGrid.ActualHeight) bordery = imgGrid.ActualHeight - imgBorder.ActualHeight;

                    imgBorder.Margin = new Thickness(borderx, bordery, 0, 0);
                    SetMaskGrid();
                }
                else if (Action == MouseActionEx.ImageDrag)
                {
                    this.Cursor = Cursors.Hand;
                    // The image is panned by the same offset rule from its position at press, but
                    // without clamping, so it may be dragged partly or fully outside the grid.
                    double borderx = _imageDragLocation.X + (location.X - mouseDownPoint.X);
                    double bordery = _imageDragLocation.Y + (location.Y - mouseDownPoint.Y);
                    sourceImage.Margin = new Thickness(borderx, bordery, 0, 0);
                    SetMaskGrid();
                }
                else
                {
                    this.Cursor = Cursors.Arrow;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// 鼠标离开
        /// </summary>
        /// <param name="sender">事件触发者</param>
        /// <param name="e">路由事件参数</param>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Ends the action so that a drag does not resume when the pointer re-enters. The
            // cached border position is only refreshed on release.
            Action = MouseActionEx.None;
        }

        #endregion

        #region 图片缩放 拖拽 旋转

        //图片放缩比例
        private double _scale = 1;
        TransformGroup group = new TransformGroup();
        //原始图片宽高
        private double _imageBaseWidth = 0;
        private double _imageBaseHeight = 0;
        /// <summary>
        /// 放大缩小
        /// </summary>
        private void Scaling()
        {
            try
            {
                {
                    // The new size is the base size times _scale. The margin shifts by half the
                    // size change so the image centre stays in place. Example: base 600 wide,
                    // displayed at 600, scale 1.1: the width becomes 660, widthDiff = -30, and the
                    // left margin moves 30 to the left.
                    _imageBaseLocation = sourceImage.TransformToAncestor(imgGrid).Transform(new Point(0, 0));
                    double imageWidth = _imageBaseWidth * _scale;
                    double imageHeight = _imageBaseHeight * _scale;

                    double widthDiff = (sourceImage.ActualWidth - imageWidth) / 2;
                    double heightDiff = (sourceImage.ActualHeight - imageHeight) / 2;
                    sourceImage.Margin = new Thickness(_imageBaseLocation.X + widthDiff, _imageBaseLocation.Y + heightDiff, 0, 0);
                    sourceImage.Width = imageWidth;
                    sourceImage.Height = imageHeight;
                    _imageBaseLocation = sourceImage.TransformToAncestor(imgGrid).Transform(new Point(0, 0));
                    SetScalingButtonState();
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "图片缩放错误", "图片编辑", ErrorLevel.general, "", "");
            }
            finally
            {
                // Runs after every zoom step, whether or not it succeeded.
                GeneralTools.StaticMethod.MemoryGC.ClearMemory();
            }
        }

        /// <summary>
        /// 还原
        /// </summary>
        /// <param name="sender">事件触发者</param>
        /// <param name="e">路由事件参数</param>
        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            // Reloads and refits the base image and restores the default border, discarding zoom,
            // pan and rotation.
            Init();
        }

        /// <summary>
        /// 旋转按钮
        /// </summary>
        /// <param name="sender">事件触发者</param>
        /// <param name="e">路由事件参数</param>
        private void Rotate_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Rotates 90 degrees clockwise, starting from the file currently shown
                // (_outCutImagePath), so repeated clicks accumulate. The base size is swapped so
                // later zoom steps use the rotated aspect ratio. The displayed width and height
                // are exchanged and the margin recomputed around the old centre. Example: image at
                // (0,50) sized 600x300 has centre (300,200); rotated to 300x600 its margin becomes
                // (150,-100).
                var imgStartPoint = sourceImage.TransformToAncestor(imgGrid).Transform(new Point(0, 0));
                double imageheight = sourceImage.Height;
                double imagewidth = sourceImage.Width;
                //交换原始宽高
                double imgTemp = _imageBaseWidth;
                _imageBaseWidth = _imageBaseHeight;
                _imageBaseHeight = imgTemp;
                Point rotate_mousecenter = new Point(imgStartPoint.X + (sourceImage.Width / 2), imgStartPoint.Y + (sourceImage.Height / 2));
                var bitmap = new Bitmap(_outCutImagePath);
                bitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                sourceImage.Source = ImageCache.BitmapToBitmapImage(bitmap);
                //修改展示框大小
                sourceImage.Width = imageheight;
                sourceImage.Height = imagewidth;
                var rotateImgstartX = rotate_mousecenter.X - (imageheight / 2);
                var rotateImgstartY = rotate_mousecenter.Y - (imagewidth / 2);
                sourceImage.Margin = new Thickness(rotateImgstartX, rotateImgstartY, 0, 0);

                //把图片保存下来
                Task.Factory.StartNew(() =>
                {
                    _rotateTimes++;
                    try
                    {
                        switch (_rotateTimes % 4)
                        {
                            case 0: _outCutImagePath = vm.EditBaseImage; break;
                            case 1: _outCutImagePath = Path.Combine(Path.GetDirectoryName(vm.EditBaseImage), Path.GetFileNameWithoutExtension(vm.EditBaseImage) + "_90" + Path.GetExtension(vm.EditBaseImage)); break;
                            case 2: _outCutImagePath = Path.Combine(Path.GetDirectoryName(vm.EditBaseImage), Path.GetFileNameWithoutExtension(vm.EditBaseImage) + "_180" + Path.GetExtension(vm.EditBaseImage)); break;
                            case 3: _outCutImagePath = Path.Combine(Path.GetDirectoryName(vm.EditBaseImage), Path.GetFileNameWithoutExtension(vm.EditBaseImage) + "_270" + Path.GetExtension(vm.EditBaseImage)); break;
                        }

                        // A rotated copy that already exists on disk is reused, not rewritten.
                        if (File.Exists(_outCutImagePath))
                            return;

                        MemoryStream stream = new MemoryStream();
                        // The encoding follows the base image's extension: JPEG for .jpg/.jpeg,
                        // PNG otherwise.
                        switch (Path.GetExtension(vm.EditBaseImage).ToLower())
                        {
                            case ".jpg":
                            case ".jpeg":
                                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                                break;
                            default:
                                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                                break;
                        }
                        byte[] buffer = stream.ToArray();
                        using (FileStream outstream = new FileStream(_outCutImagePath, FileMode.OpenOrCreate))
                        {
                            outstream.Write(buffer, 0, buffer.Length);
                            outstream.Flush();
                            stream.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.WriteError(ex.ToString(), "图片旋转错误", "图片编辑", ErrorLevel.general, "", "");
                    }
                }).Wait();
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "图片旋转错误", "图片编辑", ErrorLevel.general, "", "");
            }
            finally
            {
                GeneralTools.StaticMethod.MemoryGC.ClearMemory();
            }
        }

        //倍率按钮
        private void SetScalingButtonState()
        {
            // At or below 1 zoom-out is disabled; at or above 5 zoom-in is disabled; in between
            // both are enabled.
            if (_scale <= 1)
            {
                narrowBt.IsEnabled = false;
                enlargeBt.IsEnabled = true;
            }
            else if (_scale >= 5)
            {
                enlargeBt.IsEnabled = false;
                narrowBt.IsEnabled = true;
            }
            else
            {
                enlargeBt.IsEnabled = true;
                narrowBt.IsEnabled = true;
            }
        }

        /// <summary>
        /// 缩小
        /// </summary>
        /// <param name="sender">事件触发者</param>
        /// <param name="e">路由事件参数</param>
        private void Narrow_Click(object sender, RoutedEventArgs e)
        {
            // Matches the button state, so wheel input cannot push the scale below 1.
            if (_scale <= 1) return;
            _scale -= 0.1;
            Scaling();
        }

        /// <summary>
        /// 放大
        /// </summary>
        /// <param name="e"></param>
        private void Enlarge_Click(object sender, RoutedEventArgs e)
        {
            // Matches the button state, so wheel input cannot push the scale above 5.
            if (_scale >= 5) return;
            _scale += 0.1;
            Scaling();
        }

        #endregion

        #region 识别显示处理

        //记录编辑后图片路径
        string _outCutImagePath = "";
        //记录旋转次数
        int _rotateTimes = 0;
        //图片是否锁定鼠标事件
        bool _islocked = false;

        /// <summary>
        /// Shows or hides the eight handles and Begin, enables or disables the tool buttons, and
        /// sets the lock to the opposite of the argument. Enabling turns both zoom buttons on
        /// whatever the scale is.
        /// </summary>
        private void ButtonEnabled(bool isenabled)
        {
            R_LeftUp.Visibility = isenabled ? Visibility.Visible : Visibility.Collapsed;
            R_Up.Visibility = isenabled ? Visibility.Visible : Visibility.Collapsed;
            R_RightUp.Visibility = isenabled ? Visibility.Visible : Visibility.Collapsed;
            R_Right.Visibility = isenabled ? Visibility.Visible : Visibility.Collapsed;
            R_RightDown.Visibility = isenabled ? Visibility.Visible : Visibility.Collapsed;
            R_Down.Visibility = isenabled ? Visibility.Visible : Visibility.Collapsed;
            R_LeftDown.Visibility = isenabled ? Visibility.Visible : Visibility.Collapsed;
            R_Left.Visibility = isenabled ? Visibility.Visible : Visibility.Collapsed;
            enlargeBt.IsEnabled = isenabled;
            narrowBt.IsEnabled = isenabled;
            rotateBt.IsEnabled = isenabled;
            resetBt.IsEnabled = isenabled;
            beginBt.Visibility = isenabled ? Visibility.Visible : Visibility.Collapsed;
            _islocked = !isenabled;
            reImportBt.IsEnabled = isenabled;
        }

        private MemoryStream GetCutImage(Bitmap sourceImg, int resWidth, int resHeight, int realx, int realy, int width, int height)
        {
            // Draws the source region (realx, realy, width, height) in pixels into a resWidth x
            // resHeight bitmap; when the sizes differ the crop is scaled. The stream is returned
            // positioned after the encoded data, which the caller reads with ToArray.
            MemoryStream mstream = new MemoryStream();
            Bitmap bitmap = new Bitmap(resWidth, resHeight);
            Graphics g = Graphics.FromImage(bitmap);
            g.DrawImage(sourceImg,
            new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
            new System.Drawing.Rectangle(realx, realy, width, height),
            GraphicsUnit.Pixel);
            switch (Path.GetExtension(_outCutImagePath).ToLower())
            {
                case ".jpg":
                case ".jpeg":
                    bitmap.Save(mstream, System.Drawing.Imaging.ImageFormat.Jpeg);
                    break;
                default:
                    bitmap.Save(mstream, System.Drawing.Imaging.ImageFormat.Png);
                    break;
            }
            return mstream;
        }
        /// <summary>
        /// 识别按钮
        /// </summary>
        private void Begin_Click(object sender, RoutedEventArgs e)
        {
            //此处进行当前截图 和识别处理
            try
            {
                // The border's offset from the image's top-left corner, in device-independent
                // units, is divided by the display scale to give source pixels. Example: a
                // 2400-pixel-wide image shown 600 wide gives scale 0.25. A border at offset
                // (100,40) sized 310x120 then maps to source rect (400,160) sized 1240x480.
                var sourceImgStartPoint = imgBorder.TransformToAncestor(imgGrid).Transform(new Point(0, 0));
                var sourceImgPoint = sourceImage.TransformToAncestor(imgGrid).Transform(new Point(0, 0));
                //X轴
                double borderx = sourceImgStartPoint.X - sourceImgPoint.X;
                //Y轴
                double bordery = sourceImgStartPoint.Y - sourceImgPoint.Y;
                var currentImg = (System.Windows.Media.Imaging.BitmapImage)sourceImage.Source;
                //缩放比例=当前图片框宽/原始图片宽
                double scale = sourceImage.ActualWidth / currentImg.PixelWidth;

                //根据 缩放 和 图片移动 进行计算真实截取像素
                int realx = Convert.ToInt32(borderx / scale);
                int realy = Convert.ToInt32(bordery / scale);
                //识别区域高宽
                int boxwidth = Convert.ToInt32(imgBorder.ActualWidth / scale);
                int boxheight = Convert.ToInt32(imgBorder.ActualHeight / scale);
                var sourceimgpath = _outCutImagePath;
                // The crop is read from the current file, so any rotation on screen is also in the
                // pixels sent for recognition.
                Bitmap originalimg = new Bitmap(sourceimgpath);
                var mstream = GetCutImage(originalimg, boxwidth, boxheight, realx, realy, boxwidth, boxheight);
                //如果mstream过大 则把此尺寸进行缩放后 在保存
                if (mstream.Length > 5242880 && (boxwidth > 1000 || boxheight > 1000))
                {
                    mstream = GetCutImage(originalimg, boxwidth / 2, boxheight / 2, realx, realy, boxwidth, boxheight);
                }
                originalimg.Dispose();

                // A new GUID name in the local temp folder keeps each recognition request in its
                // own file. The extension matches the encoding chosen in GetCutImage.
                string savepath = Guid.NewGuid().ToString();
                savepath = Path.Combine(LocalTemp.GetTempPath(), savepath + Path.GetExtension(_outCutImagePath));
                //写流
                byte[] b = mstream.ToArray();
    
                using (FileStream fs = new FileStream(savepath, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(b, 0, b.Length);
                    fs.Flush();
                    fs.Close();
                    mstream.Dispose();
                }
                // The editor is locked before recognition starts; ResultSet unlocks it when the
                // view model reports -1 or 0.
                ButtonEnabled(false);
                //识别
                vm.ImageOCR(savepath);
            }
            catch (Exception ex)
            {
                // On any failure while measuring, cropping or saving, the editor is unlocked so
                // the user can retry.
                LoggerHelper.WriteError(ex.ToString(), "图片裁剪错误", "图片编辑", ErrorLevel.general, "", "");
                TransparentMessageBox.Show("发生错误，请重试", TransparentMessageBox.TranparentBoxType.Warn, 2000, this, 45, 0);
                beginBt.Visibility = System.Windows.Visibility.Visible;
                ButtonEnabled(true);
            }
        }

        /// <summary>
        /// 滚轮放大 缩小
        /// </summary>
        /// <param name="e"></param>
        private void Window_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel event calls the zoom handlers, changing the scale by one 0.1 step in the
            // wheel's direction; a zero delta does nothing.
            if (_islocked) return;
            if (e.Delta > 0)
            {
                Enlarge_Click(this, new RoutedEventArgs());
            }
            else if (e.Delta < 0)
            {
                Narrow_Click(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// 重新选择
        /// </summary>
        private void Import_Click(object sender, RoutedEventArgs e)
        {
            // The dialog offers only .jpg, .png and .jpeg files.
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Filter = "图片文件|*.jpg;*.png;*.jpeg";
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var imagePath = ofd.FileName;
                var errormsg = "";
                //图片校验
                if (OCRImageEditViewModel.OCRImportImageJust(ref imagePath, ref errormsg))
                {
                    //发重新初始化图片消息
                    Messenger.Default.Send<string>(imagePath, MessageToken.OCRImageEdit);
                }
                else
                {
                    TransparentMessageBox.Show(errormsg, TransparentMessageBox.TranparentBoxType.Warn, 2000, this, 45, 0);
                }
            }
        }
        #endregion
    }
}
