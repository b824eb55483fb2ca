/*
 * Runs one floating tool window that shows grouped mode icons, an input strip for the active
 * widget and a markdown prompt line. Mount builds the icon grids, layer combo and empty input
 * area. SetWidget then fills the input strip from the widget's Arg and TArg arrays, which it holds
 * by reference, so edits land directly in the widget's data. Icon clicks and hot keys both go
 * through SelMode, which lets the switcher callback decide whether the new mode gets highlighted.
 * Values are multiplied by the widget's scale for display and divided by it when typed, and
 * mSettingText keeps code-driven text writes from looking like user edits.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Flux.Controls;
using static Flux.BA;
using static Flux.Colors;
using static Flux.Geo;
using static Flux.Theme;
using static Flux.UI;
using static Flux.Widget;

namespace Flux
{
public class ModeBar : FXWindow
{
/// <summary>
/// Lazily created single instance; the constructor is private, so It is the only way to get one.
/// </summary>
static ModeBar? sIt;

#region State
public static ModeBar It => sIt ?? ( sIt = new () );
/// <summary>
/// Both setters rebuild the prompt at once, so setting Phase and then PhaseArgs renders twice.
/// </summary>
public int Phase { set { mPhase = value; SetPhaseText(); } }
public object[] PhaseArgs { set { mPhaseArgs = value; SetPhaseText(); } }
int mPhase;
object[]? mPhaseArgs;
/// <summary>
/// False before the first access, with no widget attached, or while the Pick mode is selected.
/// </summary>
public static bool Running => sIt?.mWidget != null && !(sIt.mSelMode == EMode.Pick);
EMode mSelMode;
Dictionary<Key, EMode[]>? mHotKeys;
/// <summary>
/// One flag per parameter, set by Set(n, x, true) and cleared when UpdateValues rewrites that box.
/// </summary>
bool[] mDirty = [];
/// <summary>
/// Indexed like the widget's inputs; Button and Checkbox slots hold placeholder boxes that never
/// join the visual tree.
/// </summary>
TextBox[] mTextBox = NoTextBoxes;
TextBox? mFirstBox;
Func<EMode, bool> ?mSwitcher;    // what to do when subcommand is clicked
readonly HashSet<EMode> mDisabled = [];
readonly Dictionary<EMode, Border> mImgMap = [];
/// <summary>
/// Remembers the last position used within each hot key's mode array so repeated presses cycle
/// through it.
/// </summary>
readonly Dictionary<Key, int> mModeIndex = [];
Action<Layer2>? mLayerChanged;
int mIdPrompt;
Border? mPromptArea;
double[] mParam = [];
string[] mTParam = [];
/// <summary>
/// True while code writes a box's text, so OnTextChanged skips the change.
/// </summary>
bool mSettingText;
Widget? mWidget;
ComboBox? mLayersCombo;
StackPanel? mInputStack;
int mDecimals;

internal EMode SelMode
{
   set
   {
      // Reselecting the current mode or choosing a disabled one does nothing.
      if ( value == mSelMode || mDisabled.Contains( value ) )
         return;
      // The old highlight is cleared and mSelMode changes even if the switcher then declines,
      // leaving no icon highlighted.
      if ( mImgMap.ContainsKey( mSelMode ) )
         mImgMap[ mSelMode ].Background = Brushes.Transparent;
      mSelMode = value;
      if ( mSwitcher != null && mSwitcher( mSelMode ) )
         if ( mImgMap.ContainsKey( mSelMode ) )
            mImgMap[ mSelMode ].Background = FBrush.NearWhite;
   } //set
} //SelMode

#endregion State


#region API

public void FocusOnFirstBox ()
{
   if ( mFirstBox != null )
      { mFirstBox.Focus(); mFirstBox.SelectAll(); }
} //FocusOnFirstBox


public void Enable ( bool enable, int tooltip, params EMode[] modes )
{
   foreach ( var mode in modes )
   {
      if ( mImgMap.TryGetValue( mode, out var imgMap ) )
      {
         var img = (Image) imgMap.Child;
         img.Source  = UI.GetModeIcon( mode, !enable );
         // Non-short-circuit OR; the reason text is appended only when disabling with a nonzero
         // tooltip id.
         img.ToolTip = tooltip == 0 | enable ? mode.XL () : mode.XL() + " : " + tooltip.XL(); 
         // mDisabled is what SelMode and the hot-key cycling in KeyWatch consult.
         if ( enable ) mDisabled.Remove( mode ); else mDisabled.Add( mode );
      }
   } //loop
} //Enable


/// <summary>
/// idx must be a valid input index; a placeholder slot accepts the call but has no visible effect.
/// </summary>
public void EnableTextBox ( bool enable, int idx, string ?tooltip = null )
{
   var tb = mTextBox[ idx ];
   tb.IsEnabled = enable;
   tb.ToolTip   = tooltip;
   // Disabled boxes still show their tooltip, for 60000 ms, so the reason stays readable.
   ToolTipService.SetShowOnDisabled( tb, !enable );
   ToolTipService.SetShowDuration( tb, 60000 );
} //EnableTextBox


public void Mount ( Func<EMode, bool> switcher, EMode[] modes, Dictionary<Key,EMode[]>? hotKeys )
{
   (Border, UniformGrid) CreateSubPanel ()
   {
      var border = new Border { BorderBrush = Brushes.Gray, BorderThickness = new (1),
                                Margin = new Thickness(1), Padding = new (1), CornerRadius = new (3) };
      var grid   = new UniformGrid { Columns = 2 };
      border.Child = grid;
      return (border, grid);
   } //CreateSubPanel

   // Detaches handlers from the previous widget's boxes and clears any leftover input controls.
   SetWidget( null );
   // Assigned directly rather than through SelMode, so the switcher is not called during setup.
   mSelMode  = EMode.SP;
   mSwitcher = switcher;
   mImgMap.Clear();
   mHotKeys  = hotKeys;
   mModeIndex.Clear();

   var stack = new StackPanel { Orientation = Orientation.Vertical, Margin = new Thickness(4) };
   var horz  = new StackPanel { Orientation = Orientation.Horizontal };
   stack.Add( horz );

   var key = new Dictionary<EMode,Key>();
   // Inverts hot key to modes into mode to key; a mode listed under several keys shows the last
   // one.
   foreach ( var kp in hotKeys ?? [] )
      foreach ( var mode in kp.Value ) key[ mode ] = kp.Key;

   UniformGrid grid = null!;
   // EMode.None and EMode.CoordSys act as group separators and get no icon.
   foreach ( var mode in modes )
      if ( mode is EMode.None or EMode.CoordSys )
      {
         // Sizes the finished group to count/4 + 1 columns, e.g. 6 icons give 2 columns of 3 rows
         // and 3 icons give 1 column; the last group keeps the 2 columns from CreateSubPanel.
         if ( grid != null ) grid.Columns = grid.Children.Count / 4 + 1;
         grid = null!;
      }
      else
      {
         if ( grid == null )
         {
            var (brd, Grd) = CreateSubPanel();
            grid = Grd;
            horz.Add( brd );
         } //if
         var tip = mode.XL ();
         if ( key.TryGetValue( mode, out var k ) )
            tip += "\nKey: *" + k.ToString() + "*";
         var img = new Image { Source = UI.GetModeIcon( mode ), Margin = new Thickness(1),
                               Width = 20, Height = 20,
                               ToolTip = Markdown.Render( tip, double.NaN ) };
         var bck = new Border { Child = img, Tag = mode };
         // Dictionary.Add throws on a duplicate key, so each mode may appear only once in modes.
         mImgMap.Add( mode, bck );
         grid.Children.Add( bck );
         bck.MouseDown += OnImageClick;
      } //loop

   // The layer combo is docked right and the input stack fills the rest; it starts collapsed until
   // ShowLayers has layers.
   var din  = new DockPanel { Margin = Thk(0,8,0,2) };
   mInputStack = new () { Orientation = Orientation.Horizontal };
   mLayersCombo = new () { MinWidth = 90, MaxWidth = 150, HorizontalAlignment = HorizontalAlignment.Right,
                           VerticalAlignment = VerticalAlignment.Bottom,
                           DisplayMemberPath = "Name", Focusable = false, Visibility = Visibility.Collapsed,
                           ToolTip = 6440.XL() };
   mLayersCombo.SetFont( EFont.Parmtr );
   mLayersCombo.SelectionChanged += OnLayerSelectionChanged;
   din.Add( mLayersCombo, Dock.Right );
   din.Add( mInputStack );

   stack.Add( din ).Add( mPromptArea = new () );
   Content = stack;

   mWidget = null;
   Show();
} //Mount


/// <summary>
/// Keys are watched only while the window is visible.
/// </summary>
void OnVisibleChanged ( object sender, DependencyPropertyChangedEventArgs e )
   { if ( IsVisible ) KeyNotify.Listen( KeyNotify.EClient.ModelView, KeyWatch ); else KeyNotify.StopListening( KeyWatch ); }


/// <summary>
/// Button, Checkbox and Text inputs are ignored; otherwise, only when click is true, the raw value
/// is stored and its box redrawn, e.g. x = 2.5 with scale 10 shows 25.
/// </summary>
public void Set ( int n, double x, bool click )
{
   var iType = mWidget?.IType[ n ];
   if ( iType is EWidgetInput.Button or EWidgetInput.Checkbox or EWidgetInput.Text ) return;

   if ( click )
   {
      mParam[ n ] = x; mDirty[ n ] = true;
      UpdateValues();
   } //if
} //Set


public string Get ( int n )
   => mTextBox[ n ].Text;


public void ShowLayers ( Layer2[] layers, Action<Layer2> changeCallback )
{
   if ( mLayersCombo != null && !layers.IsBlank() )
   {
      // The callback is stored before ItemsSource is replaced, so selection changes raised during
      // the swap reach the new callback.
      mLayerChanged = changeCallback;
      var selLayer  = mLayersCombo.SelectedItem;          // save current selection...
      mLayersCombo.ItemsSource = layers;                  // update the selection list...
      // Prefers the previous selection, then the layer marked Current, then the first layer.
      mLayersCombo.SelectedItem = selLayer                // ...and hopefully, set the selected layer...
                                ?? layers.FirstOrDefault( a => a.Use == Layer2.EUse.Current )    //   if no previous, try to use the current one...
                                ?? layers[ 0 ];                                                     //   or use the first one in the list
      // A single layer offers no choice, so the combo is shown only for two or more.
      mLayersCombo.Visibility = layers.Length > 1 ? Visibility.Visible : Visibility.Collapsed;
   }
   else if ( mLayersCombo != null )
      mLayersCombo.Visibility = Visibility.Collapsed;
} //ShowLayers


public void Set ( int n, string txt, bool click )
   { mTParam[ n ] = txt; mSettingText = true;
     // mTParam is always updated, but the box only when click is true; the guard flag is cleared
     // in either case.
     if ( click ) mTextBox[ n ].Text = txt; mSettingText = false; }


/// <summary>
/// Raises SelectionChanged, which calls the stored layer callback.
/// </summary>
internal void SetLayer ( Layer2 layer )
   => mLayersCombo.SelectedItem = layer;   // reset to desired layer

internal void SetWidget ( Widget? widget )
{
   // Old boxes are unhooked first so they stop calling into the new widget.
   mTextBox.ForEach( a => { a.TextChanged -= OnTextChanged; a.LostFocus -= OnLostFocus; a.GotFocus -= OnGotFocus; } );
   // A null widget only clears the UI; the clearing is skipped before Mount has built the prompt
   // area.
   if ( widget == null ) { if ( mPromptArea != null ) { mPromptArea.Child = null; mInputStack.Children.Clear(); } mWidget = null; return; }
   mDecimals  = FX.Env.UIDecimals;
   mWidget    = widget;
   mIdPrompt  = widget.IDPrompt;
   // Held by reference, so assignments to mParam and mTParam update the widget's own arrays.
   mParam     = widget.Arg;
   mDirty     = new bool[ mParam.Length ];
   mTParam    = widget.TArg;
   // An IDInput of 0 means no inputs; the label count sets how many controls exist, and IType and
   // Arg must have at least that many entries.
   var labels = widget.IDInput.XLSplit();
   if ( widget.IDInput == 0 ) labels = NoStrings;
   mTextBox   = new TextBox[ labels.Length ];
   mFirstBox  = null;
   for ( int i = 0; i < labels.Length; i++ )
   {
      var itype = widget.IType[ i ];
      if ( itype == EWidgetInput.Button )
      {
         if ( mInputStack != null )
         {
            Button button;
            mInputStack.Add( button = new Button { Content = labels[ i ], Tag = i, MinWidth = 50,
                                                  Padding = new (4, 0, 4, 0) }.SetFont(EFont.Parmtr).SetMargin( 8, 0, 0, 0 ) );
            button.Click += OnButtonClick;
         }
         // Placeholder box, kept so later indexes still line up with the widget's inputs.
         mTextBox[ i ] = new FXTextBox { Tag = i };
      }
      else if ( itype == EWidgetInput.Checkbox )
      {
         if ( mInputStack != null )
         {
            mInputStack.Add( new TextBlock { VerticalAlignment = VerticalAlignment.Center,
                                             Text = labels[i] }.SetFont( EFont.Parmtr ).SetMargin( 8, 0, 2, 0 ) );
            // Any nonzero parameter shows as checked.
            var cb = new CheckBox { VerticalAlignment = VerticalAlignment.Center, Tag = i, IsChecked = mParam[ i ] != 0 };
            cb.Checked   += OnCheckboxToggle;
            cb.Unchecked += OnCheckboxToggle;
            mInputStack.Add( cb );
         }
         mTextBox[ i ] = new FXTextBox { Tag = i };
      }
      else
      {
         TextBox box;
         mTextBox[ i ] = box = new FXTextBox { VerticalAlignment = VerticalAlignment.Center,
                                               MinWidth = 50, MaxWidth = 250, Tag = i };
         // The first real text box is the target of FocusOnFirstBox.
         if ( mFirstBox == null ) mFirstBox = box;
         if ( mInputStack != null )
         {
            mInputStack.Add( new TextBlock { VerticalAlignment = VerticalAlignment.Center,
                                             Text = labels[i] }.SetFont( EFont.Parmtr ).SetMargin( i == 0 ? 0 : 8, 0, 2, 0 ) );
            box.SetFont( EFont.Parmtr );
            if ( itype == EWidgetInput.Text )
            {
               box.Text = widget.TArg[ i ];
               // Text inputs zero their numeric slot so a NaN there cannot block the all-values
               // check in OnTextChanged.
               mParam[ i ] = 0;
            } //if
            else if ( !mParam[ i ].IsNaN() )
               box.Text = ( mParam[ i ] * widget.GetScale( i ) ).ToS( mDecimals );

            if ( Inch && InchDebug && itype == EWidgetInput.Normal ) box.Background = FBrush.InchBgrd;
            box.TextChanged += OnTextChanged;
            box.LostFocus   += OnLostFocus;
            box.GotFocus    += OnGotFocus;
            mInputStack.Add( box );
         }
      } //if
   } //loop

   if ( mPromptArea != null ) mPromptArea.Child = null;
   mPhase = -1;
   // The Phase setter renders the prompt for phase 0 of the new widget.
   Phase = 0;
   Visibility = Visibility.Visible;
} //SetWidget


public void SetWindowPos ()
   => FX.SetWindowPositionFromTopLeft( this, 0, 400 );


/// <summary>
/// Detaches the widget, hides the window and drops all built controls; Mount must run again before
/// the bar can be reused.
/// </summary>
public void Unmount ()
{
   SetWidget(null);
   Hide();
   mSelMode     = EMode.SP;
   mSwitcher    = null;
   mLayerChanged= null;
   if ( mLayersCombo != null )
      mLayersCombo.SelectionChanged -= OnLayerSelectionChanged;
   Content = null;
} //Unmount

#endregion API


#region Privates

void UpdateValues ()
{
   // Only dirty boxes are rewritten; NaN becomes empty text and other values are scaled, e.g. 0.5
   // with scale 100 shows 50.
   for ( int i = 0; i < mDirty.Length; i++ )  if ( mDirty[ i ] )
   {
      string txt = "";
      mDirty[ i ] = false;
      double v = mParam[ i ];
      if ( !v.IsNaN() )
      {
         if ( mWidget != null ) v *= mWidget.GetScale( i );
         txt = v.ToS(mDecimals);
      } //if
      mSettingText = true;
      mTextBox[ i ].Text = txt;
      mSettingText = false;
   } //loop
} //UpdateValues


/// <summary>
/// The Tag was set to the mode when Mount created the icon.
/// </summary>
void OnImageClick ( object sender, MouseButtonEventArgs e )
   => SelMode = (EMode) ((Border) sender).Tag;


/// <summary>
/// Passes null if the selected item is not a Layer2.
/// </summary>
void OnLayerSelectionChanged ( object sender, SelectionChangedEventArgs e )
   => mLayerChanged?.Invoke( mLayersCombo.SelectedItem as Layer2 );


ModeBar ()
{
   SetWindowPos();
   // Position is set before Init, which receives the PosMemo flag.
   Init( null, EFlag.SizeToContent | EFlag.Translucent | EFlag.PosMemo, null, null );
   IsVisibleChanged += OnVisibleChanged;
   new KeepWithinOwner( this );
   MouseDown += OnMouseDown;
} //constructor


void SetPhaseText ()
{
   if ( mWidget != null )
   {
      // The prompt's text id is IDPrompt plus the phase, e.g. 500 and phase 2 give 502; PhaseArgs,
      // when set, fill its placeholders.
      var s = mPhaseArgs == null ? ( mIdPrompt + mPhase ).XL() : ( mIdPrompt + mPhase ).XL( mPhaseArgs );
      var markDown = "*" + mWidget.Mode.XL() + "*" + ": " + s;
      if ( mPromptArea != null ) mPromptArea.Child = Markdown.Render( markDown );
   } //if
} //SetPhaseText


/// <summary>
/// Closing is always cancelled, so the single instance survives; Hide and Unmount remove it from
/// view.
/// </summary>
protected override void OnClosing ( CancelEventArgs e )
   => e.Cancel = true;


protected override bool KeyWatch ( Key key )
{
   switch ( key )
   {
      case Key.Enter:
         mWidget?.PanelKeyPressed( Key.Enter );
         return Running;

      case Key.Escape:
         // Captured before the widget handles Escape, since handling it may move the widget back
         // to phase zero.
         var needReset = mWidget?.PhaseZero == false;
         mWidget?.PanelKeyPressed( Key.Escape );
         // Otherwise, when running at phase zero, Escape falls through to the hot-key lookup.
         if ( !Running | needReset )
            return false;
         break;

      case Key.Tab:
         if ( mTextBox.Length != 0 )
         {
            if ( mWidget != null ) mWidget.KeyboardMode = true;
            // Pending values are written into the boxes before the first one takes focus.
            UpdateValues();
            mTextBox[ 0 ].Focus();
         }
         return Running;
   } //switch

   // Ctrl chords are left to other listeners.
   if ( UI.CtrlPressed ) return false;

   int index;
   if ( mHotKeys?.TryGetValue( key, out var array ) == true )
   {
      // A key whose modes are all disabled is still consumed.
      if ( array.Any( a => !mDisabled.Contains( a ) ) )
      {
         if ( !mModeIndex.TryGetValue( key, out index ) )
            index = array.IndexOf( a => !mDisabled.Contains( a ) );

         // If the current mode belongs to this key, it steps forward cyclically past disabled
         // entries, e.g. [A, B, C] with B disabled goes from A to C and then back to A.
         if ( array.Contains( mSelMode ) )
            do index = ( index + 1 ) % array.Length;
            while ( mDisabled.Contains( array[ index ] ) );

         mModeIndex[ key ] = index;
         SelMode = array[ index ];
      }
      return true;
   } //if
   return false;
} //KeyWatch


void OnMouseDown ( object sender, MouseButtonEventArgs e )
{
   var dev = e.MouseDevice;
   if ( dev != null && dev.LeftButton == MouseButtonState.Pressed )
   {
      // DragMove returns only after the button is released, so the overlap check uses the dropped
      // position.
      DragMove();
      var cb     = CmdBar.It;
      var cbBound = new Bound2( cb.Left, cb.Top + cb.ActualHeight, cb.Left + cb.ActualWidth, cb.Top );
      var thisB = new Bound2( Left, Top + ActualHeight, Left + ActualWidth, Top );
      // If the window overlaps CmdBar, it snaps to the CmdBar's right edge.
      if ( cbBound.Intersects( thisB ) ) // move this window to the right of CmdBar
         Left = cb.Left + cb.ActualWidth;
      e.Handled = true;
   } //if
} //OnMouseDown


/// <summary>
/// The button's Tag holds its input index.
/// </summary>
void OnButtonClick ( object sender, RoutedEventArgs e )
   => mWidget!.PanelButtonClicked( (int) ((Button) sender).Tag );


void OnCheckboxToggle ( object sender, RoutedEventArgs e )
{
   var cb = (CheckBox) sender;
   var i  = (int) cb.Tag;
   // Checkbox state is stored as 1 or 0 in the shared parameter array before the widget is told.
   mParam[ i ] = cb.IsChecked == true ? 1 : 0;
   mWidget!.PanelTypedIn( i );
} //OnCheckboxToggle


void OnTextChanged ( object sender, TextChangedEventArgs e )
{
   if ( mSettingText ) return;
   var box = (TextBox) sender;
   var i   = (int) box.Tag;
   // Text inputs copy the string; numeric ones try a plain number first and then an expression
   // evaluated in degrees.
   if ( mWidget!.IType[ i ] == EWidgetInput.Text )
   {
      mTParam[ i ] = mTextBox[ i ].Text;
      mWidget!.PanelTypedIn( i );
   } //if
   else
      if ( TryParse( mTextBox[ i ].Text, out double x ) || new DEval{ Degrees = true}.Evaluate( mTextBox[i].Text, out x ) == DEval.EStatus.OK )
      {
         // Converts back to internal units, e.g. 25 typed with scale 10 stores 2.5; text that
         // cannot be parsed leaves the old value.
         mParam[ i ] = x / mWidget.GetScale( i );
         // The widget is notified only once no parameter is NaN.
         if ( mParam.All( a => !a.IsNaN() ) )
            mWidget!.PanelTypedIn( i );
      }
} //OnTextChanged


void OnGotFocus ( object sender, RoutedEventArgs e )
{
   // Focusing a box switches the widget to keyboard mode and writes pending values into the boxes.
   mWidget!.KeyboardMode = true;
   UpdateValues();
} //OnGotFocus


void OnLostFocus ( object sender, RoutedEventArgs e )
{
   var box = (TextBox) sender;
   var i   = (int) box.Tag;
   if ( mWidget!.IType[ i ] == EWidgetInput.Text )
   {
      mTParam[ i ] = mTextBox[ i ].Text;
      Set( i, mTParam[ i ], true );
   } //if
   else
      if ( !TryParse(mTextBox[i].Text, out double dontCare) )
      {
         var status = new DEval { Degrees = true}.Evaluate( mTextBox[ i ].Text, out double x );
         if ( status == DEval.EStatus.OK )
            Set( i, x / mWidget.GetScale( i ), true );
      }
} //OnLostFocus

#endregion Privates
} //ModeBar
} //Flux
