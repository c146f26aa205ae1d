/*
 * Gives untyped read and write access to properties of the app's view models and controls, and of
 * the platform RadialGradientBrush. Each get method takes an object, casts it to one concrete type
 * and returns one property as object; value-type results are boxed. Each set method casts the
 * target, then casts the incoming value to the property's type, then assigns. A get and a set for
 * the same member share a number: 2296 names both halves of SOI_Affiliation.Affiliation, and a
 * member with only a get method cannot be assigned here. The methods hold no state, need no call
 * order and cache nothing, so every call casts again and reads the property as it stands at that
 * moment.
 */
namespace SeltaVo.VelreVo_XamlTypeInfo
{
    using global::System;

    internal partial class XamlTypeInfoProvider
    {
        /// <summary>
        /// The cast is to an interface, so any object that implements ITerritoryObject is accepted.
        /// An object that does not implement it throws InvalidCastException before ApiName is read.
        /// A null instance passes the cast and then throws NullReferenceException on the property
        /// access.
        /// </summary>
        private object get_2278_ITerritoryObject_ApiName(object instance)
        {
            return ((global::SeltaVo.Model.ITerritoryObject)instance).ApiName;
        }

        /// <summary>
        /// Reads IsSubmitClicked from an AssignTerritoriesControl. There is no matching set method,
        /// so this member can be read but not assigned through this class.
        /// </summary>
        private object get_2279_AssignTerritoriesControl_IsSubmitClicked(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.AssignTerritoriesControl)instance).IsSubmitClicked;
        }

        /// <summary>
        /// This starts the read-only SOI_Control members, numbered 2280 through 2295, plus 2328
        /// further down. Each one returns the property's current value. Nothing here stores or
        /// recomputes it, so a caller that needs a value after a change must call again.
        /// </summary>
        private object get_2280_SOI_Control_CanvasWidth(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_Control)instance).CanvasWidth;
        }

        private object get_2281_SOI_Control_CanvasHeight(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_Control)instance).CanvasHeight;
        }

        private object get_2282_SOI_Control_ChildWidth(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_Control)instance).ChildWidth;
        }

        private object get_2283_SOI_Control_ChildHeight(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_Control)instance).ChildHeight;
        }

        /// <summary>
        /// ChildActualWidth, ChildActualWidthMargin and ChildActualWidthMarginHalf are three
        /// separate property reads. This class does not derive one from another, so whatever
        /// relation holds between them is kept by SOI_Control itself.
        /// </summary>
        private object get_2284_SOI_Control_ChildActualWidth(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_Control)instance).ChildActualWidth;
        }

        private object get_2285_SOI_Control_ChildActualWidthMargin(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_Control)instance).ChildActualWidthMargin;
        }

        private object get_2286_SOI_Control_ChildActualWidthMarginHalf(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_Control)instance).ChildActualWidthMarginHalf;
        }

        /// <summary>
        /// MinimumRadius and MaximumRadius are returned exactly as read. There is no clamping and
        /// no check that the minimum is below the maximum, so a caller comparing MainRadius against
        /// them must do that comparison itself.
        /// </summary>
        private object get_2287_SOI_Control_MinimumRadius(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_Control)instance).MinimumRadius;
        }

        private object get_2288_SOI_Control_MaximumRadius(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_Control)instance).MaximumRadius;
        }

        private object get_2289_SOI_Control_MainRadius(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_Control)instance).MainRadius;
        }

        private object get_2290_SOI_Control_ChildDistance(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_Control)instance).ChildDistance;
        }

        /// <summary>
        /// The child-distance bounds follow the same rule as the radius bounds: each is a plain
        /// read with no check against ChildDistance.
        /// </summary>
        private object get_2291_SOI_Control_MinimumChildDistance(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_Control)instance).MinimumChildDistance;
        }

        private object get_2292_SOI_Control_MaximumChildDistance(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_Control)instance).MaximumChildDistance;
        }

        /// <summary>
        /// Each center coordinate takes its own call and its own cast. Reading X and then Y is two
        /// separate reads, with nothing here tying them to the same moment.
        /// </summary>
        private object get_2293_SOI_Control_CanvasCenterX(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_Control)instance).CanvasCenterX;
        }

        private object get_2294_SOI_Control_CanvasCenterY(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_Control)instance).CanvasCenterY;
        }

        /// <summary>
        /// Returns the reference held in ListData. This method adds no copy of its own, so the
        /// caller gets whatever object the property getter hands back.
        /// </summary>
        private object get_2295_SOI_Control_ListData(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_Control)instance).ListData;
        }

        /// <summary>
        /// These are the first SOI_Affiliation members, which belong to a view model rather than a
        /// control. Member 2296 also has a set method, which casts Value to MAffiliation. Any other
        /// type throws InvalidCastException, while null passes the reference cast and is stored.
        /// </summary>
        private object get_2296_SOI_Affiliation_Affiliation(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).Affiliation;
        }
        /// <summary>
        /// The instance is cast first and Value second, then the assignment runs. So with a null
        /// instance and a mistyped Value, the InvalidCastException from Value is raised before the
        /// null target can raise NullReferenceException.
        /// </summary>
        private void set_2296_SOI_Affiliation_Affiliation(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).Affiliation = (global::SeltaVo.Model.MAffiliation)Value;
        }

        private object get_2297_SOI_Affiliation_ParentVM(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).ParentVM;
        }
        /// <summary>
        /// Value must be convertible by reference to VMSOI; a view model of an unrelated type
        /// throws InvalidCastException. Assigning null is allowed by the cast and replaces the
        /// parent with null.
        /// </summary>
        private void set_2297_SOI_Affiliation_ParentVM(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).ParentVM = (global::SeltaVo.ViewModel.VMSOI)Value;
        }

        private object get_2298_SOI_Affiliation_AccountPersonLocation(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).AccountPersonLocation;
        }
        /// <summary>
        /// Value must be an SOI_AccountPersonLocation or null. Anything else fails the cast before
        /// the property is touched.
        /// </summary>
        private void set_2298_SOI_Affiliation_AccountPersonLocation(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).AccountPersonLocation = (global::SeltaVo.ViewModel.SphereOfInfluence.SOI_AccountPersonLocation)Value;
        }

        /// <summary>
        /// IsAccount, IsPerson, HasLocation and HasIdentifier (2299 to 2302) have no set methods.
        /// HasRelatedAccounts at 2303 does, so among these flags only that one can be assigned
        /// through this class.
        /// </summary>
        private object get_2299_SOI_Affiliation_IsAccount(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).IsAccount;
        }

        private object get_2300_SOI_Affiliation_IsPerson(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).IsPerson;
        }

        private object get_2301_SOI_Affiliation_HasLocation(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).HasLocation;
        }

        private object get_2302_SOI_Affiliation_HasIdentifier(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).HasIdentifier;
        }

        private object get_2303_SOI_Affiliation_HasRelatedAccounts(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).HasRelatedAccounts;
        }
        /// <summary>
        /// (bool)Value is an unboxing conversion, so only a boxed bool passes. The string "True" or
        /// a boxed int 1 throws InvalidCastException, and null throws NullReferenceException
        /// because bool cannot hold null.
        /// </summary>
        private void set_2303_SOI_Affiliation_HasRelatedAccounts(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).HasRelatedAccounts = (bool)Value;
        }

        /// <summary>
        /// IsOutofTerritory and IsNew use the same bool unboxing as HasRelatedAccounts. A caller
        /// must pass true or false as a bool, not a string or a number.
        /// </summary>
        private object get_2304_SOI_Affiliation_IsOutofTerritory(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).IsOutofTerritory;
        }
        private void set_2304_SOI_Affiliation_IsOutofTerritory(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).IsOutofTerritory = (bool)Value;
        }

        private object get_2305_SOI_Affiliation_IsNew(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).IsNew;
        }
        private void set_2305_SOI_Affiliation_IsNew(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).IsNew = (bool)Value;
        }

        /// <summary>
        /// RoleLabel and Role, and InfluenceLabel and Influence, are separate read-only members.
        /// Each getter returns only its own property, so a label and its value are neither read
        /// together nor checked against each other here.
        /// </summary>
        private object get_2306_SOI_Affiliation_RoleLabel(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).RoleLabel;
        }

        private object get_2307_SOI_Affiliation_InfluenceLabel(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).InfluenceLabel;
        }

        private object get_2308_SOI_Affiliation_Role(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).Role;
        }

        private object get_2309_SOI_Affiliation_Influence(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).Influence;
        }

        /// <summary>
        /// RelationshipStrength, TherapeuticArea and Comment are returned unchanged. A null
        /// reference-type property comes back as null rather than being replaced with a default.
        /// </summary>
        private object get_2310_SOI_Affiliation_RelationshipStrength(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).RelationshipStrength;
        }

        private object get_2311_SOI_Affiliation_TherapeuticArea(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).TherapeuticArea;
        }

        private object get_2312_SOI_Affiliation_Comment(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).Comment;
        }

        private object get_2313_SOI_Affiliation_Name(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).Name;
        }

        /// <summary>
        /// NameAndLocation is read as a property of its own. It is not assembled here from Name and
        /// AccountPersonLocation, so any formatting comes from SOI_Affiliation.
        /// </summary>
        private object get_2314_SOI_Affiliation_NameAndLocation(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).NameAndLocation;
        }

        private object get_2315_SOI_Affiliation_Icon(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).Icon;
        }

        private object get_2316_SOI_Affiliation_Identifier(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).Identifier;
        }

        /// <summary>
        /// ItemBorderBrush is read-only through this class. A caller can read the brush object but
        /// cannot swap in another one here.
        /// </summary>
        private object get_2317_SOI_Affiliation_ItemBorderBrush(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).ItemBorderBrush;
        }

        private object get_2318_SOI_Affiliation_CountBadge(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).CountBadge;
        }
        /// <summary>
        /// (int)Value unboxes, so it needs a boxed int exactly. A boxed 3 succeeds, but a boxed
        /// long 3L or a boxed double 3.0 throws InvalidCastException even though the number is the
        /// same.
        /// </summary>
        private void set_2318_SOI_Affiliation_CountBadge(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).CountBadge = (int)Value;
        }

        /// <summary>
        /// ShowCountBadge has no set method, so through this class the badge can only be changed
        /// via CountBadge at 2318. Whether the flag follows the count is decided inside
        /// SOI_Affiliation, not here.
        /// </summary>
        private object get_2319_SOI_Affiliation_ShowCountBadge(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).ShowCountBadge;
        }

        /// <summary>
        /// ShowMainArrow, ShowChildArrow and FilterPassed (2320 to 2322) are read-only flags. Each
        /// is a plain boxed read with no setter counterpart.
        /// </summary>
        private object get_2320_SOI_Affiliation_ShowMainArrow(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).ShowMainArrow;
        }

        private object get_2321_SOI_Affiliation_ShowChildArrow(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).ShowChildArrow;
        }

        private object get_2322_SOI_Affiliation_FilterPassed(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).FilterPassed;
        }

        /// <summary>
        /// The four text-position flags (2323 to 2326) are each set with their own call. Nothing
        /// here makes them exclusive: setting ShowTextRight to true leaves ShowTextLeft as it was
        /// unless the SOI_Affiliation property itself changes it.
        /// </summary>
        private object get_2323_SOI_Affiliation_ShowTextRight(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).ShowTextRight;
        }
        private void set_2323_SOI_Affiliation_ShowTextRight(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).ShowTextRight = (bool)Value;
        }

        private object get_2324_SOI_Affiliation_ShowTextLeft(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).ShowTextLeft;
        }
        private void set_2324_SOI_Affiliation_ShowTextLeft(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).ShowTextLeft = (bool)Value;
        }

        private object get_2325_SOI_Affiliation_ShowTextTop(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).ShowTextTop;
        }
        private void set_2325_SOI_Affiliation_ShowTextTop(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).ShowTextTop = (bool)Value;
        }

        private object get_2326_SOI_Affiliation_ShowTextBottom(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).ShowTextBottom;
        }
        private void set_2326_SOI_Affiliation_ShowTextBottom(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).ShowTextBottom = (bool)Value;
        }

        private object get_2327_SOI_Affiliation_ShowSelected(object instance)
        {
            return ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).ShowSelected;
        }
        /// <summary>
        /// ShowSelected takes a boxed bool under the same unboxing rule as the other flags. Passing
        /// null throws NullReferenceException.
        /// </summary>
        private void set_2327_SOI_Affiliation_ShowSelected(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.SphereOfInfluence.SOI_Affiliation)instance).ShowSelected = (bool)Value;
        }

        /// <summary>
        /// This last SOI_Control member sits apart from 2280 to 2295 in the numbering but follows
        /// the same read-only cast-and-read pattern.
        /// </summary>
        private object get_2328_SOI_Control_UserControlForMainAccount(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_Control)instance).UserControlForMainAccount;
        }

        /// <summary>
        /// DisplayMemberPath uses a reference cast to string. A null Value is accepted and stored,
        /// while any non-string object, such as a boxed number, throws InvalidCastException.
        /// </summary>
        private object get_2329_MultiSelectComboBox_DisplayMemberPath(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox.MultiSelectComboBox)instance).DisplayMemberPath;
        }
        private void set_2329_MultiSelectComboBox_DisplayMemberPath(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox.MultiSelectComboBox)instance).DisplayMemberPath = (string)Value;
        }

        /// <summary>
        /// MultiSelectDSButton has no set method, so the button can be read but not replaced
        /// through this class.
        /// </summary>
        private object get_2330_MultiSelectComboBox_MultiSelectDSButton(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox.MultiSelectComboBox)instance).MultiSelectDSButton;
        }

        private object get_2331_MultiSelectComboBox_MultiSelectComboBoxSource(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox.MultiSelectComboBox)instance).MultiSelectComboBoxSource;
        }
        /// <summary>
        /// Accepts any IEnumerable: a List&lt;T&gt;, an array, or even a string, since string
        /// implements IEnumerable. The cast converts nothing, so the control receives the same
        /// object the caller passed.
        /// </summary>
        private void set_2331_MultiSelectComboBox_MultiSelectComboBoxSource(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox.MultiSelectComboBox)instance).MultiSelectComboBoxSource = (global::System.Collections.IEnumerable)Value;
        }

        private object get_2332_MultiSelectComboBox_SelectedItems(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox.MultiSelectComboBox)instance).SelectedItems;
        }
        /// <summary>
        /// The cast is to the non-generic IList. A List&lt;string&gt; or an
        /// ObservableCollection&lt;T&gt; passes because both implement IList, while a
        /// HashSet&lt;T&gt; or a sequence that only implements IEnumerable throws
        /// InvalidCastException.
        /// </summary>
        private void set_2332_MultiSelectComboBox_SelectedItems(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox.MultiSelectComboBox)instance).SelectedItems = (global::System.Collections.IList)Value;
        }

        private object get_2333_MultiSelectComboBox_Text(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox.MultiSelectComboBox)instance).Text;
        }
        /// <summary>
        /// global::System.String is the same type as string in DisplayMemberPath, so the same rules
        /// apply: null passes and other types throw.
        /// </summary>
        private void set_2333_MultiSelectComboBox_Text(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox.MultiSelectComboBox)instance).Text = (global::System.String)Value;
        }

        private object get_2334_MultiSelectComboBox_DefaultText(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox.MultiSelectComboBox)instance).DefaultText;
        }
        private void set_2334_MultiSelectComboBox_DefaultText(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox.MultiSelectComboBox)instance).DefaultText = (string)Value;
        }

        private object get_2335_MultiSelectComboBox_SelectedItemsText(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox.MultiSelectComboBox)instance).SelectedItemsText;
        }
        /// <summary>
        /// SelectedItemsText is assigned directly and independently of SelectedItems. This method
        /// neither rebuilds the text from the selection nor checks that the two match.
        /// </summary>
        private void set_2335_MultiSelectComboBox_SelectedItemsText(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox.MultiSelectComboBox)instance).SelectedItemsText = (string)Value;
        }

        /// <summary>
        /// SOIEditPlacementTarget is read-only here; IsSelected, below, is the only SOI_ItemChild
        /// member this class can assign.
        /// </summary>
        private object get_2336_SOI_ItemChild_SOIEditPlacementTarget(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_ItemChild)instance).SOIEditPlacementTarget;
        }

        private object get_2337_SOI_ItemChild_IsSelected(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_ItemChild)instance).IsSelected;
        }
        private void set_2337_SOI_ItemChild_IsSelected(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_ItemChild)instance).IsSelected = (bool)Value;
        }

        /// <summary>
        /// These members are platform properties of Microsoft.UI.Xaml.Media.RadialGradientBrush.
        /// GradientStops has no set method here, so the stops collection can be read but not
        /// replaced through this class.
        /// </summary>
        private object get_2338_RadialGradientBrush_GradientStops(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).GradientStops;
        }

        private object get_2339_RadialGradientBrush_Center(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).Center;
        }
        /// <summary>
        /// Center and GradientOrigin unbox to Windows.Foundation.Point, so Value must be a boxed
        /// Point, such as new Point(0.5, 0.5). A Vector2 or the string "0.5,0.5" throws
        /// InvalidCastException.
        /// </summary>
        private void set_2339_RadialGradientBrush_Center(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).Center = (global::Windows.Foundation.Point)Value;
        }

        private object get_2340_RadialGradientBrush_GradientOrigin(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).GradientOrigin;
        }
        private void set_2340_RadialGradientBrush_GradientOrigin(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).GradientOrigin = (global::Windows.Foundation.Point)Value;
        }

        private object get_2341_RadialGradientBrush_RadiusX(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).RadiusX;
        }
        /// <summary>
        /// Casting to System.Double unboxes a double. A boxed 0.5 works, but a boxed int 1 throws
        /// InvalidCastException, so a whole-number radius must arrive as 1.0. RadiusY follows the
        /// same rule.
        /// </summary>
        private void set_2341_RadialGradientBrush_RadiusX(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).RadiusX = (global::System.Double)Value;
        }

        private object get_2342_RadialGradientBrush_RadiusY(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).RadiusY;
        }
        private void set_2342_RadialGradientBrush_RadiusY(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).RadiusY = (global::System.Double)Value;
        }

        private object get_2343_RadialGradientBrush_SpreadMethod(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).SpreadMethod;
        }
        /// <summary>
        /// GradientSpreadMethod is an enum, which is a value type. A null Value throws
        /// NullReferenceException, and a value boxed as a different enum type throws
        /// InvalidCastException.
        /// </summary>
        private void set_2343_RadialGradientBrush_SpreadMethod(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).SpreadMethod = (global::Microsoft.UI.Xaml.Media.GradientSpreadMethod)Value;
        }

        private object get_2344_RadialGradientBrush_InterpolationSpace(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).InterpolationSpace;
        }
        /// <summary>
        /// InterpolationSpace takes a CompositionColorSpace from Microsoft.UI.Composition, not a
        /// Xaml media type. The boxed value must be of that enum.
        /// </summary>
        private void set_2344_RadialGradientBrush_InterpolationSpace(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).InterpolationSpace = (global::Microsoft.UI.Composition.CompositionColorSpace)Value;
        }

        private object get_2345_RadialGradientBrush_MappingMode(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).MappingMode;
        }
        /// <summary>
        /// MappingMode unboxes a BrushMappingMode under the same enum rules as SpreadMethod.
        /// </summary>
        private void set_2345_RadialGradientBrush_MappingMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance).MappingMode = (global::Microsoft.UI.Xaml.Media.BrushMappingMode)Value;
        }

        private object get_2346_SOI_ItemMain_VMActionFlyout(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_ItemMain)instance).VMActionFlyout;
        }
        /// <summary>
        /// Value must be convertible by reference to VMActionItems, so an object whose type derives
        /// from it also passes. Null is accepted and stored.
        /// </summary>
        private void set_2346_SOI_ItemMain_VMActionFlyout(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_ItemMain)instance).VMActionFlyout = (global::SeltaVo.ViewModel.VMActionItems)Value;
        }

        /// <summary>
        /// ListOfItems is read-only, while ListOfSelectedItems at 2350 has a setter. The source
        /// list and the selection are handled by separate members.
        /// </summary>
        private object get_2347_SOI_SelectionList_ListOfItems(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_SelectionList)instance).ListOfItems;
        }

        /// <summary>
        /// MyKeyValue exposes Key and Value as strings, each with a get and a set method. The
        /// setter parameter named Value is unrelated to the Value property, and both string casts
        /// accept null.
        /// </summary>
        private object get_2348_MyKeyValue_Key(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyKeyValue)instance).Key;
        }
        private void set_2348_MyKeyValue_Key(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.MyKeyValue)instance).Key = (global::System.String)Value;
        }

        private object get_2349_MyKeyValue_Value(object instance)
        {
            return ((global::SeltaVo.ViewModel.MyKeyValue)instance).Value;
        }
        private void set_2349_MyKeyValue_Value(object instance, object Value)
        {
            ((global::SeltaVo.ViewModel.MyKeyValue)instance).Value = (global::System.String)Value;
        }

        private object get_2350_SOI_SelectionList_ListOfSelectedItems(object instance)
        {
            return ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_SelectionList)instance).ListOfSelectedItems;
        }
        /// <summary>
        /// The cast names the exact generic type ObservableCollection&lt;MyKeyValue&gt;. Because
        /// class generics are invariant, an ObservableCollection&lt;object&gt; holding only
        /// MyKeyValue items still throws InvalidCastException, and so does a
        /// List&lt;MyKeyValue&gt;.
        /// </summary>
        private void set_2350_SOI_SelectionList_ListOfSelectedItems(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SphereOfInfluence.SOI_SelectionList)instance).ListOfSelectedItems = (global::System.Collections.ObjectModel.ObservableCollection<global::SeltaVo.ViewModel.MyKeyValue>)Value;
        }

        /// <summary>
        /// Message is read-only through this class; there is no method here to change the spinner
        /// text.
        /// </summary>
        private object get_2351_SpinnerControl_Message(object instance)
        {
            return ((global::SeltaVo.View.Controls.SpinnerControl)instance).Message;
        }

        private object get_2352_SuggestionItemDataTemplateSelector_SingleSuggestionTemplate(object instance)
        {
            return ((global::SeltaVo.View.Controls.Suggestions.SuggestionItemDataTemplateSelector)instance).SingleSuggestionTemplate;
        }
        /// <summary>
        /// The single and grouped suggestion templates are assigned separately, so setting one
        /// leaves the other untouched. Either can be set to null, since the DataTemplate cast lets
        /// null through.
        /// </summary>
        private void set_2352_SuggestionItemDataTemplateSelector_SingleSuggestionTemplate(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.Suggestions.SuggestionItemDataTemplateSelector)instance).SingleSuggestionTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }

        private object get_2353_SuggestionItemDataTemplateSelector_GroupedSuggestionsTemplate(object instance)
        {
            return ((global::SeltaVo.View.Controls.Suggestions.SuggestionItemDataTemplateSelector)instance).GroupedSuggestionsTemplate;
        }
        private void set_2353_SuggestionItemDataTemplateSelector_GroupedSuggestionsTemplate(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.Suggestions.SuggestionItemDataTemplateSelector)instance).GroupedSuggestionsTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }

        private object get_2354_AccountSuggestionsControl_EnableVerticalScroll(object instance)
        {
            return ((global::SeltaVo.View.Controls.Suggestions.AccountSuggestionsControl)instance).EnableVerticalScroll;
        }
        /// <summary>
        /// EnableVerticalScroll takes a boxed bool. A string or a number is not converted and
        /// throws InvalidCastException.
        /// </summary>
        private void set_2354_AccountSuggestionsControl_EnableVerticalScroll(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.Suggestions.AccountSuggestionsControl)instance).EnableVerticalScroll = (bool)Value;
        }

        private object get_2355_PercentageBarGraph_TotalBarWidth(object instance)
        {
            return ((global::SeltaVo.View.Controls.Suggestions.PercentageBarGraph)instance).TotalBarWidth;
        }
        /// <summary>
        /// TotalBarWidth, NormalPercentageWidth and UrgentPercentageWidth are each set on their
        /// own, and each needs a boxed double. Nothing here keeps the two percentage widths within
        /// the total: 60.0 and 50.0 against a total of 100.0 are stored as given.
        /// </summary>
        private void set_2355_PercentageBarGraph_TotalBarWidth(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.Suggestions.PercentageBarGraph)instance).TotalBarWidth = (global::System.Double)Value;
        }

        private object get_2356_PercentageBarGraph_NormalPercentageWidth(object instance)
        {
            return ((global::SeltaVo.View.Controls.Suggestions.PercentageBarGraph)instance).NormalPercentageWidth;
        }
        private void set_2356_PercentageBarGraph_NormalPercentageWidth(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.Suggestions.PercentageBarGraph)instance).NormalPercentageWidth = (global::System.Double)Value;
        }

        private object get_2357_PercentageBarGraph_UrgentPercentageWidth(object instance)
        {
            return ((global::SeltaVo.View.Controls.Suggestions.PercentageBarGraph)instance).UrgentPercentageWidth;
        }
        private void set_2357_PercentageBarGraph_UrgentPercentageWidth(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.Suggestions.PercentageBarGraph)instance).UrgentPercentageWidth = (global::System.Double)Value;
        }

        private object get_2358_SuggestionBarGraph_TopBorderVisibility(object instance)
        {
            return ((global::SeltaVo.View.Controls.Suggestions.SuggestionBarGraph)instance).TopBorderVisibility;
        }
        /// <summary>
        /// Visibility is an enum, so Value must be a boxed Visibility, such as
        /// Visibility.Collapsed. A bool false is not translated and throws InvalidCastException.
        /// </summary>
        private void set_2358_SuggestionBarGraph_TopBorderVisibility(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.Suggestions.SuggestionBarGraph)instance).TopBorderVisibility = (global::Microsoft.UI.Xaml.Visibility)Value;
        }

        /// <summary>
        /// This shares its property name with 2358 but casts to SuggestionRecordTypePanel. Passing
        /// a SuggestionBarGraph instance here throws InvalidCastException even though both types
        /// have TopBorderVisibility.
        /// </summary>
        private object get_2359_SuggestionRecordTypePanel_TopBorderVisibility(object instance)
        {
            return ((global::SeltaVo.View.Controls.Suggestions.SuggestionRecordTypePanel)instance).TopBorderVisibility;
        }
        private void set_2359_SuggestionRecordTypePanel_TopBorderVisibility(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.Suggestions.SuggestionRecordTypePanel)instance).TopBorderVisibility = (global::Microsoft.UI.Xaml.Visibility)Value;
        }

        /// <summary>
        /// BarItemsControlName is read-only; the other SunriseHorizontalbar members through 2370
        /// all have set methods.
        /// </summary>
        private object get_2360_SunriseHorizontalbar_BarItemsControlName(object instance)
        {
            return ((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)instance).BarItemsControlName;
        }

        private object get_2361_SunriseHorizontalbar_BarItemsSource(object instance)
        {
            return ((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)instance).BarItemsSource;
        }
        private void set_2361_SunriseHorizontalbar_BarItemsSource(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)instance).BarItemsSource = (global::System.Collections.IEnumerable)Value;
        }

        private object get_2362_SunriseHorizontalbar_Barbackground(object instance)
        {
            return ((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)instance).Barbackground;
        }
        /// <summary>
        /// Any Brush subclass is accepted by the reference cast, for example a SolidColorBrush or a
        /// RadialGradientBrush. Null is accepted as well.
        /// </summary>
        private void set_2362_SunriseHorizontalbar_Barbackground(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)instance).Barbackground = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_2363_SunriseHorizontalbar_BarHeight(object instance)
        {
            return ((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)instance).BarHeight;
        }
        /// <summary>
        /// BarHeight, BarMaxHeight and BarMinHeight are stored independently, with no ordering
        /// check here. A minimum of 40.0 and a maximum of 20.0 would both be accepted, and each
        /// value must be a boxed double.
        /// </summary>
        private void set_2363_SunriseHorizontalbar_BarHeight(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)instance).BarHeight = (global::System.Double)Value;
        }

        private object get_2364_SunriseHorizontalbar_BarMaxHeight(object instance)
        {
            return ((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)instance).BarMaxHeight;
        }
        private void set_2364_SunriseHorizontalbar_BarMaxHeight(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)instance).BarMaxHeight = (global::System.Double)Value;
        }

        private object get_2365_SunriseHorizontalbar_BarMinHeight(object instance)
        {
            return ((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)instance).BarMinHeight;
        }
        private void set_2365_SunriseHorizontalbar_BarMinHeight(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)instance).BarMinHeight = (global::System.Double)Value;
        }

        private object get_2366_SunriseHorizontalbar_ItemsControlMargin(object instance)
        {
            return ((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)instance).ItemsControlMargin;
        }
        /// <summary>
        /// Value unboxes to a Thickness struct. A boxed new Thickness(4) passes, but a boxed double
        /// 4.0 throws rather than being expanded to four equal sides.
        /// </summary>
        private void set_2366_SunriseHorizontalbar_ItemsControlMargin(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)instance).ItemsControlMargin = (global::Microsoft.UI.Xaml.Thickness)Value;
        }

        private object get_2367_SunriseHorizontalbar_ShowBar(object instance)
        {
            return ((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)instance).ShowBar;
        }
        private void set_2367_SunriseHorizontalbar_ShowBar(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)instance).ShowBar = (bool)Value;
        }

        private object get_2368_SunriseHorizontalbar_BarType(object instance)
        {
            return ((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)instance).BarType;
        }
        /// <summary>
        /// BarType must be a boxed SunriseHorizontalbarType. Null throws NullReferenceException
        /// because the enum is a value type.
        /// </summary>
        private void set_2368_SunriseHorizontalbar_BarType(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)instance).BarType = (global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbarType)Value;
        }

        private object get_2369_SunriseHorizontalbar_BarItemTemplate(object instance)
        {
            return ((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)instance).BarItemTemplate;
        }
        private void set_2369_SunriseHorizontalbar_BarItemTemplate(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)instance).BarItemTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }

        private object get_2370_SunriseHorizontalbar_IsBarItemsCentered(object instance)
        {
            return ((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)instance).IsBarItemsCentered;
        }
        /// <summary>
        /// IsBarItemsCentered uses the same bool unboxing rule, and is independent of
        /// ItemsControlMargin.
        /// </summary>
        private void set_2370_SunriseHorizontalbar_IsBarItemsCentered(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)instance).IsBarItemsCentered = (bool)Value;
        }

        /// <summary>
        /// ViewModel has no set method, so a SunriseSingleItemSelectionCtrl's view model can be
        /// read but not replaced here; ShowPrimaryButton, below, can be set.
        /// </summary>
        private object get_2371_SunriseSingleItemSelectionCtrl_ViewModel(object instance)
        {
            return ((global::SeltaVo.View.Controls.SunriseSingleItemSelectionCtrl)instance).ViewModel;
        }

        private object get_2372_SunriseSingleItemSelectionCtrl_ShowPrimaryButton(object instance)
        {
            return ((global::SeltaVo.View.Controls.SunriseSingleItemSelectionCtrl)instance).ShowPrimaryButton;
        }
        private void set_2372_SunriseSingleItemSelectionCtrl_ShowPrimaryButton(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SunriseSingleItemSelectionCtrl)instance).ShowPrimaryButton = (bool)Value;
        }

        private object get_2373_SyncWindow_SyncPopup(object instance)
        {
            return ((global::SeltaVo.View.Controls.SyncWindow)instance).SyncPopup;
        }
        /// <summary>
        /// The SyncPopup reference is replaced with the cast Popup. A null Value passes the cast
        /// and clears the reference.
        /// </summary>
        private void set_2373_SyncWindow_SyncPopup(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.SyncWindow)instance).SyncPopup = (global::Microsoft.UI.Xaml.Controls.Primitives.Popup)Value;
        }

        private object get_2374_TabItemTemplateSelector_DefaultTemplate(object instance)
        {
            return ((global::SeltaVo.View.Controls.TabCtrl.TabItemTemplateSelector)instance).DefaultTemplate;
        }
        private void set_2374_TabItemTemplateSelector_DefaultTemplate(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.TabCtrl.TabItemTemplateSelector)instance).DefaultTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }

        /// <summary>
        /// CountTemplate has no set method, unlike DefaultTemplate at 2374. It can be read through
        /// this class but not assigned.
        /// </summary>
        private object get_2375_TabItemTemplateSelector_CountTemplate(object instance)
        {
            return ((global::SeltaVo.View.Controls.TabCtrl.TabItemTemplateSelector)instance).CountTemplate;
        }
    }
}
