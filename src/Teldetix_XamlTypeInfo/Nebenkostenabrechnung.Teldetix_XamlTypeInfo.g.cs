#pragma warning disable 1591

namespace Nebenkostenabrechnung.Teldetix_XamlTypeInfo
{
    using global::System;
    using global::Microsoft.UI.Xaml;
    using global::Microsoft.UI.Xaml.Controls;
    using global::Microsoft.UI.Xaml.Controls.Primitives;
    using global::Microsoft.UI.Xaml.Data;
    using global::Microsoft.UI.Xaml.Input;
    using global::Microsoft.UI.Xaml.Interop;
    using global::Microsoft.UI.Xaml.Media;
    using global::Microsoft.UI.Xaml.Media.Animation;
    using global::Microsoft.UI.Xaml.Navigation;
    using global::Microsoft.UI.Xaml.Shapes;
    using global::CommunityToolkit.WinUI.UI.Controls;
    using global::CommunityToolkit.WinUI.UI.Controls.Primitives;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Collections.ObjectModel;
    using global::System.Windows.Input;
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    partial class XamlTypeInfoProvider
    {
        string[] _typeNameTable;
        Type[] _typeTable;
        List<Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> _otherProviders;

        
        public Microsoft.UI.Xaml.Markup.IXamlType GetXamlTypeByType(Type type)
        {
            Microsoft.UI.Xaml.Markup.IXamlType xamlType;
            lock (_xamlTypeCacheByType)
            {
                
                if (_xamlTypeCacheByType.TryGetValue(type, out xamlType))
                {
                    return xamlType;
                }

                int typeIndex = LookupTypeIndexByType(type);
                
                if(typeIndex != -1)
                {
                    xamlType = CreateXamlType(typeIndex);
                }

                XamlUserType xamlUserType = xamlType as XamlUserType;
                if (xamlType == null || (xamlUserType != null
                    && xamlUserType.IsReturnTypeStub && !xamlUserType.IsLocalType))
                {
                    Microsoft.UI.Xaml.Markup.IXamlType otherType =
                        CheckOtherMetadataProvidersForType(type);
                    if (otherType != null && (otherType.IsConstructible ||
                        xamlType == null))
                    {
                        xamlType = otherType;
                    }
                }

                if (xamlType != null)
                {
                    _xamlTypeCacheByName.Add(xamlType.FullName, xamlType);
                    _xamlTypeCacheByType.Add(xamlType.UnderlyingType, xamlType);
                }
            }

            return xamlType;
        }

        public Microsoft.UI.Xaml.Markup.IXamlType GetXamlTypeByName(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }

            Microsoft.UI.Xaml.Markup.IXamlType xamlType;
            
            lock (_xamlTypeCacheByType)
            {
                if (_xamlTypeCacheByName.TryGetValue(typeName, out xamlType))
                {
                    return xamlType;
                }

                int typeIndex = LookupTypeIndexByName(typeName);
                
                if(typeIndex != -1)
                {
                    xamlType = CreateXamlType(typeIndex);
                }

                XamlUserType xamlUserType = xamlType as XamlUserType;
                if (xamlType == null || (xamlUserType != null
                    && xamlUserType.IsReturnTypeStub && !xamlUserType.IsLocalType))
                {
                    Microsoft.UI.Xaml.Markup.IXamlType otherType =
                        CheckOtherMetadataProvidersForName(typeName);
                    if (otherType != null && (otherType.IsConstructible ||
                        xamlType == null))
                    {
                        xamlType = otherType;
                    }
                }

                if (xamlType != null)
                {
                    _xamlTypeCacheByName.Add(xamlType.FullName, xamlType);
                    _xamlTypeCacheByType.Add(xamlType.UnderlyingType, xamlType);
                }
            }

            return xamlType;
        }

        public Microsoft.UI.Xaml.Markup.IXamlMember GetMemberByLongName(string longMemberName)
        {
            if (string.IsNullOrEmpty(longMemberName))
            {
                return null;
            }

            Microsoft.UI.Xaml.Markup.IXamlMember xamlMember;
            
            lock (_xamlMembers)
            {

                if (_xamlMembers.TryGetValue(longMemberName, out xamlMember))
                {
                    return xamlMember;
                }
                
                xamlMember = CreateXamlMember(longMemberName);

                if (xamlMember != null)
                {
                    _xamlMembers.Add(longMemberName, xamlMember);
                }
            }

            return xamlMember;
        }

        void InitTypeTables()
        {
            _typeNameTable = new string[108];
            _typeNameTable[0]   = "Microsoft.UI.Xaml.Controls.XamlControlsResources";
            _typeNameTable[1]   = "Microsoft.UI.Xaml.ResourceDictionary";
            _typeNameTable[2]   = "Object";
            _typeNameTable[3]   = "Boolean";
            _typeNameTable[4]   = "Nebenkostenabrechnung.ZahlText";
            _typeNameTable[5]   = "Nebenkostenabrechnung.NichtNull";
            _typeNameTable[6]   = "Nebenkostenabrechnung.SaldoFarbe";
            _typeNameTable[7]   = "Nebenkostenabrechnung.AbweichungFarbe";
            _typeNameTable[8]   = "Nebenkostenabrechnung.WarnHintergrund";
            _typeNameTable[9]   = "Nebenkostenabrechnung.AlsText";
            _typeNameTable[10]   = "CommunityToolkit.WinUI.UI.Controls.Primitives.DataGridColumnHeader";
            _typeNameTable[11]   = "Microsoft.UI.Xaml.Controls.ContentControl";
            _typeNameTable[12]   = "Microsoft.UI.Xaml.Media.Brush";
            _typeNameTable[13]   = "Microsoft.UI.Xaml.Visibility";
            _typeNameTable[14]   = "CommunityToolkit.WinUI.UI.Controls.DataGrid";
            _typeNameTable[15]   = "Microsoft.UI.Xaml.Controls.Control";
            _typeNameTable[16]   = "CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode";
            _typeNameTable[17]   = "System.Enum";
            _typeNameTable[18]   = "System.ValueType";
            _typeNameTable[19]   = "CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility";
            _typeNameTable[20]   = "CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility";
            _typeNameTable[21]   = "Double";
            _typeNameTable[22]   = "Microsoft.UI.Xaml.Style";
            _typeNameTable[23]   = "CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode";
            _typeNameTable[24]   = "CommunityToolkit.WinUI.UI.Controls.DataGridLength";
            _typeNameTable[25]   = "Int32";
            _typeNameTable[26]   = "Microsoft.UI.Xaml.Controls.ScrollBarVisibility";
            _typeNameTable[27]   = "Microsoft.UI.Xaml.Controls.IncrementalLoadingTrigger";
            _typeNameTable[28]   = "System.Collections.IEnumerable";
            _typeNameTable[29]   = "Microsoft.UI.Xaml.DataTemplate";
            _typeNameTable[30]   = "CommunityToolkit.WinUI.UI.Controls.DataGridRowDetailsVisibilityMode";
            _typeNameTable[31]   = "System.Collections.ObjectModel.ObservableCollection`1<CommunityToolkit.WinUI.UI.Controls.DataGridColumn>";
            _typeNameTable[32]   = "System.Collections.ObjectModel.Collection`1<CommunityToolkit.WinUI.UI.Controls.DataGridColumn>";
            _typeNameTable[33]   = "CommunityToolkit.WinUI.UI.Controls.DataGridColumn";
            _typeNameTable[34]   = "Microsoft.UI.Xaml.DependencyObject";
            _typeNameTable[35]   = "Microsoft.UI.Xaml.Data.Binding";
            _typeNameTable[36]   = "System.Nullable`1<CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection>";
            _typeNameTable[37]   = "CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection";
            _typeNameTable[38]   = "String";
            _typeNameTable[39]   = "System.Collections.ObjectModel.ObservableCollection`1<Microsoft.UI.Xaml.Style>";
            _typeNameTable[40]   = "System.Collections.ObjectModel.Collection`1<Microsoft.UI.Xaml.Style>";
            _typeNameTable[41]   = "System.Collections.IList";
            _typeNameTable[42]   = "Microsoft.UI.Xaml.Controls.SelectorBar";
            _typeNameTable[43]   = "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.SelectorBarItem>";
            _typeNameTable[44]   = "Microsoft.UI.Xaml.Controls.SelectorBarItem";
            _typeNameTable[45]   = "Microsoft.UI.Xaml.Controls.ItemContainer";
            _typeNameTable[46]   = "Microsoft.UI.Xaml.UIElement";
            _typeNameTable[47]   = "Microsoft.UI.Xaml.Controls.IconElement";
            _typeNameTable[48]   = "Microsoft.UI.Xaml.Controls.Expander";
            _typeNameTable[49]   = "Microsoft.UI.Xaml.Controls.ExpandDirection";
            _typeNameTable[50]   = "Microsoft.UI.Xaml.Controls.DataTemplateSelector";
            _typeNameTable[51]   = "Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings";
            _typeNameTable[52]   = "CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn";
            _typeNameTable[53]   = "CommunityToolkit.WinUI.UI.Controls.DataGridBoundColumn";
            _typeNameTable[54]   = "Microsoft.UI.Xaml.Media.FontFamily";
            _typeNameTable[55]   = "Windows.UI.Text.FontStyle";
            _typeNameTable[56]   = "Windows.UI.Text.FontWeight";
            _typeNameTable[57]   = "CommunityToolkit.WinUI.UI.Controls.DataGridTemplateColumn";
            _typeNameTable[58]   = "Nebenkostenabrechnung.ZahlFeld";
            _typeNameTable[59]   = "Microsoft.UI.Xaml.Controls.TextBox";
            _typeNameTable[60]   = "Nebenkostenabrechnung.TextFeld";
            _typeNameTable[61]   = "Nebenkostenabrechnung.AuswahlBox";
            _typeNameTable[62]   = "Microsoft.UI.Xaml.Controls.ComboBox";
            _typeNameTable[63]   = "Microsoft.UI.Xaml.Controls.ItemsControl";
            _typeNameTable[64]   = "Nebenkostenabrechnung.DatumFeld";
            _typeNameTable[65]   = "Microsoft.UI.Xaml.Controls.Grid";
            _typeNameTable[66]   = "Microsoft.UI.Xaml.Controls.Panel";
            _typeNameTable[67]   = "Microsoft.UI.Xaml.Controls.DropDownButton";
            _typeNameTable[68]   = "Microsoft.UI.Xaml.Controls.Button";
            _typeNameTable[69]   = "Nebenkostenabrechnung.Ansichten.AbrechnungSeite";
            _typeNameTable[70]   = "Microsoft.UI.Xaml.Controls.UserControl";
            _typeNameTable[71]   = "Nebenkostenabrechnung.Ansichten.EinstellungenSeite";
            _typeNameTable[72]   = "Nebenkostenabrechnung.Ansichten.MieterSeite";
            _typeNameTable[73]   = "Nebenkostenabrechnung.VorschlagFeld";
            _typeNameTable[74]   = "Nebenkostenabrechnung.Ansichten.ObjektSeite";
            _typeNameTable[75]   = "Nebenkostenabrechnung.Ansichten.VerwalterSeite";
            _typeNameTable[76]   = "Windows.UI.Color";
            _typeNameTable[77]   = "Byte";
            _typeNameTable[78]   = "Nebenkostenabrechnung.ImportDialog";
            _typeNameTable[79]   = "Microsoft.UI.Xaml.Controls.ContentDialog";
            _typeNameTable[80]   = "Microsoft.UI.Xaml.Controls.NavigationView";
            _typeNameTable[81]   = "Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode";
            _typeNameTable[82]   = "Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible";
            _typeNameTable[83]   = "System.Collections.Generic.IList`1<Object>";
            _typeNameTable[84]   = "Microsoft.UI.Xaml.Controls.AutoSuggestBox";
            _typeNameTable[85]   = "Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode";
            _typeNameTable[86]   = "Microsoft.UI.Xaml.Controls.StyleSelector";
            _typeNameTable[87]   = "Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode";
            _typeNameTable[88]   = "Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus";
            _typeNameTable[89]   = "Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled";
            _typeNameTable[90]   = "Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings";
            _typeNameTable[91]   = "Microsoft.UI.Xaml.Controls.ProgressRing";
            _typeNameTable[92]   = "Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings";
            _typeNameTable[93]   = "Microsoft.UI.Xaml.Thickness";
            _typeNameTable[94]   = "Microsoft.UI.Xaml.CornerRadius";
            _typeNameTable[95]   = "Microsoft.UI.Xaml.Controls.NavigationViewItem";
            _typeNameTable[96]   = "Microsoft.UI.Xaml.Controls.NavigationViewItemBase";
            _typeNameTable[97]   = "Microsoft.UI.Xaml.Controls.InfoBadge";
            _typeNameTable[98]   = "Microsoft.UI.Xaml.Controls.InfoBar";
            _typeNameTable[99]   = "Microsoft.UI.Xaml.Controls.InfoBarSeverity";
            _typeNameTable[100]   = "Microsoft.UI.Xaml.Controls.Primitives.ButtonBase";
            _typeNameTable[101]   = "System.Windows.Input.ICommand";
            _typeNameTable[102]   = "Microsoft.UI.Xaml.Controls.IconSource";
            _typeNameTable[103]   = "Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings";
            _typeNameTable[104]   = "Nebenkostenabrechnung.MainWindow";
            _typeNameTable[105]   = "Microsoft.UI.Xaml.Window";
            _typeNameTable[106]   = "Microsoft.UI.Xaml.Controls.TreeViewNode";
            _typeNameTable[107]   = "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>";

            _typeTable = new Type[108];
            _typeTable[0]  = typeof(global::Microsoft.UI.Xaml.Controls.XamlControlsResources);
            _typeTable[1]  = typeof(global::Microsoft.UI.Xaml.ResourceDictionary);
            _typeTable[2]  = typeof(global::System.Object);
            _typeTable[3]  = typeof(global::System.Boolean);
            _typeTable[4]  = typeof(global::Nebenkostenabrechnung.ZahlText);
            _typeTable[5]  = typeof(global::Nebenkostenabrechnung.NichtNull);
            _typeTable[6]  = typeof(global::Nebenkostenabrechnung.SaldoFarbe);
            _typeTable[7]  = typeof(global::Nebenkostenabrechnung.AbweichungFarbe);
            _typeTable[8]  = typeof(global::Nebenkostenabrechnung.WarnHintergrund);
            _typeTable[9]  = typeof(global::Nebenkostenabrechnung.AlsText);
            _typeTable[10]  = typeof(global::CommunityToolkit.WinUI.UI.Controls.Primitives.DataGridColumnHeader);
            _typeTable[11]  = typeof(global::Microsoft.UI.Xaml.Controls.ContentControl);
            _typeTable[12]  = typeof(global::Microsoft.UI.Xaml.Media.Brush);
            _typeTable[13]  = typeof(global::Microsoft.UI.Xaml.Visibility);
            _typeTable[14]  = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGrid);
            _typeTable[15]  = typeof(global::Microsoft.UI.Xaml.Controls.Control);
            _typeTable[16]  = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode);
            _typeTable[17]  = typeof(global::System.Enum);
            _typeTable[18]  = typeof(global::System.ValueType);
            _typeTable[19]  = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility);
            _typeTable[20]  = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility);
            _typeTable[21]  = typeof(global::System.Double);
            _typeTable[22]  = typeof(global::Microsoft.UI.Xaml.Style);
            _typeTable[23]  = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode);
            _typeTable[24]  = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridLength);
            _typeTable[25]  = typeof(global::System.Int32);
            _typeTable[26]  = typeof(global::Microsoft.UI.Xaml.Controls.ScrollBarVisibility);
            _typeTable[27]  = typeof(global::Microsoft.UI.Xaml.Controls.IncrementalLoadingTrigger);
            _typeTable[28]  = typeof(global::System.Collections.IEnumerable);
            _typeTable[29]  = typeof(global::Microsoft.UI.Xaml.DataTemplate);
            _typeTable[30]  = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridRowDetailsVisibilityMode);
            _typeTable[31]  = typeof(global::System.Collections.ObjectModel.ObservableCollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>);
            _typeTable[32]  = typeof(global::System.Collections.ObjectModel.Collection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>);
            _typeTable[33]  = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn);
            _typeTable[34]  = typeof(global::Microsoft.UI.Xaml.DependencyObject);
            _typeTable[35]  = typeof(global::Microsoft.UI.Xaml.Data.Binding);
            _typeTable[36]  = typeof(global::System.Nullable<global::CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection>);
            _typeTable[37]  = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection);
            _typeTable[38]  = typeof(global::System.String);
            _typeTable[39]  = typeof(global::System.Collections.ObjectModel.ObservableCollection<global::Microsoft.UI.Xaml.Style>);
            _typeTable[40]  = typeof(global::System.Collections.ObjectModel.Collection<global::Microsoft.UI.Xaml.Style>);
            _typeTable[41]  = typeof(global::System.Collections.IList);
            _typeTable[42]  = typeof(global::Microsoft.UI.Xaml.Controls.SelectorBar);
            _typeTable[43]  = typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>);
            _typeTable[44]  = typeof(global::Microsoft.UI.Xaml.Controls.SelectorBarItem);
            _typeTable[45]  = typeof(global::Microsoft.UI.Xaml.Controls.ItemContainer);
            _typeTable[46]  = typeof(global::Microsoft.UI.Xaml.UIElement);
            _typeTable[47]  = typeof(global::Microsoft.UI.Xaml.Controls.IconElement);
            _typeTable[48]  = typeof(global::Microsoft.UI.Xaml.Controls.Expander);
            _typeTable[49]  = typeof(global::Microsoft.UI.Xaml.Controls.ExpandDirection);
            _typeTable[50]  = typeof(global::Microsoft.UI.Xaml.Controls.DataTemplateSelector);
            _typeTable[51]  = typeof(global::Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings);
            _typeTable[52]  = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn);
            _typeTable[53]  = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridBoundColumn);
            _typeTable[54]  = typeof(global::Microsoft.UI.Xaml.Media.FontFamily);
            _typeTable[55]  = typeof(global::Windows.UI.Text.FontStyle);
            _typeTable[56]  = typeof(global::Windows.UI.Text.FontWeight);
            _typeTable[57]  = typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridTemplateColumn);
            _typeTable[58]  = typeof(global::Nebenkostenabrechnung.ZahlFeld);
            _typeTable[59]  = typeof(global::Microsoft.UI.Xaml.Controls.TextBox);
            _typeTable[60]  = typeof(global::Nebenkostenabrechnung.TextFeld);
            _typeTable[61]  = typeof(global::Nebenkostenabrechnung.AuswahlBox);
            _typeTable[62]  = typeof(global::Microsoft.UI.Xaml.Controls.ComboBox);
            _typeTable[63]  = typeof(global::Microsoft.UI.Xaml.Controls.ItemsControl);
            _typeTable[64]  = typeof(global::Nebenkostenabrechnung.DatumFeld);
            _typeTable[65]  = typeof(global::Microsoft.UI.Xaml.Controls.Grid);
            _typeTable[66]  = typeof(global::Microsoft.UI.Xaml.Controls.Panel);
            _typeTable[67]  = typeof(global::Microsoft.UI.Xaml.Controls.DropDownButton);
            _typeTable[68]  = typeof(global::Microsoft.UI.Xaml.Controls.Button);
            _typeTable[69]  = typeof(global::Nebenkostenabrechnung.Ansichten.AbrechnungSeite);
            _typeTable[70]  = typeof(global::Microsoft.UI.Xaml.Controls.UserControl);
            _typeTable[71]  = typeof(global::Nebenkostenabrechnung.Ansichten.EinstellungenSeite);
            _typeTable[72]  = typeof(global::Nebenkostenabrechnung.Ansichten.MieterSeite);
            _typeTable[73]  = typeof(global::Nebenkostenabrechnung.VorschlagFeld);
            _typeTable[74]  = typeof(global::Nebenkostenabrechnung.Ansichten.ObjektSeite);
            _typeTable[75]  = typeof(global::Nebenkostenabrechnung.Ansichten.VerwalterSeite);
            _typeTable[76]  = typeof(global::Windows.UI.Color);
            _typeTable[77]  = typeof(global::System.Byte);
            _typeTable[78]  = typeof(global::Nebenkostenabrechnung.ImportDialog);
            _typeTable[79]  = typeof(global::Microsoft.UI.Xaml.Controls.ContentDialog);
            _typeTable[80]  = typeof(global::Microsoft.UI.Xaml.Controls.NavigationView);
            _typeTable[81]  = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode);
            _typeTable[82]  = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible);
            _typeTable[83]  = typeof(global::System.Collections.Generic.IList<global::System.Object>);
            _typeTable[84]  = typeof(global::Microsoft.UI.Xaml.Controls.AutoSuggestBox);
            _typeTable[85]  = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode);
            _typeTable[86]  = typeof(global::Microsoft.UI.Xaml.Controls.StyleSelector);
            _typeTable[87]  = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode);
            _typeTable[88]  = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus);
            _typeTable[89]  = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled);
            _typeTable[90]  = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings);
            _typeTable[91]  = typeof(global::Microsoft.UI.Xaml.Controls.ProgressRing);
            _typeTable[92]  = typeof(global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings);
            _typeTable[93]  = typeof(global::Microsoft.UI.Xaml.Thickness);
            _typeTable[94]  = typeof(global::Microsoft.UI.Xaml.CornerRadius);
            _typeTable[95]  = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItem);
            _typeTable[96]  = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItemBase);
            _typeTable[97]  = typeof(global::Microsoft.UI.Xaml.Controls.InfoBadge);
            _typeTable[98]  = typeof(global::Microsoft.UI.Xaml.Controls.InfoBar);
            _typeTable[99]  = typeof(global::Microsoft.UI.Xaml.Controls.InfoBarSeverity);
            _typeTable[100]  = typeof(global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase);
            _typeTable[101]  = typeof(global::System.Windows.Input.ICommand);
            _typeTable[102]  = typeof(global::Microsoft.UI.Xaml.Controls.IconSource);
            _typeTable[103]  = typeof(global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings);
            _typeTable[104]  = typeof(global::Nebenkostenabrechnung.MainWindow);
            _typeTable[105]  = typeof(global::Microsoft.UI.Xaml.Window);
            _typeTable[106]  = typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode);
            _typeTable[107]  = typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode>);
        }
        int LookupTypeIndexByName(string typeName)
        {
            
            if (_typeNameTable == null)
            {
                InitTypeTables();
            }
            for (int i=0; i<_typeNameTable.Length; i++)
            {
                if (0 == string.CompareOrdinal(_typeNameTable[i], typeName))
                {
                    return i;
                }
            }
            return -1;
        }
        int LookupTypeIndexByType(Type type)
        {
            
            if (_typeTable == null)
            {
                InitTypeTables();
            }

            for (int i=0; i<_typeTable.Length; i++)
            {
                if (type == _typeTable[i])
                {
                    return i;
                }
            }
            return -1;
        }

        // Object activation
        object Activate_0_XamlControlsResources() { return new global::Microsoft.UI.Xaml.Controls.XamlControlsResources(); }
        object Activate_4_ZahlText() { return new global::Nebenkostenabrechnung.ZahlText(); }
        object Activate_5_NichtNull() { return new global::Nebenkostenabrechnung.NichtNull(); }
        object Activate_6_SaldoFarbe() { return new global::Nebenkostenabrechnung.SaldoFarbe(); }
        object Activate_7_AbweichungFarbe() { return new global::Nebenkostenabrechnung.AbweichungFarbe(); }
        object Activate_8_WarnHintergrund() { return new global::Nebenkostenabrechnung.WarnHintergrund(); }
        object Activate_9_AlsText() { return new global::Nebenkostenabrechnung.AlsText(); }
        object Activate_10_DataGridColumnHeader() { return new global::CommunityToolkit.WinUI.UI.Controls.Primitives.DataGridColumnHeader(); }
        object Activate_14_DataGrid() { return new global::CommunityToolkit.WinUI.UI.Controls.DataGrid(); }
        object Activate_31_ObservableCollection() { return new global::System.Collections.ObjectModel.ObservableCollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>(); }
        object Activate_32_Collection() { return new global::System.Collections.ObjectModel.Collection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>(); }
        object Activate_39_ObservableCollection() { return new global::System.Collections.ObjectModel.ObservableCollection<global::Microsoft.UI.Xaml.Style>(); }
        object Activate_40_Collection() { return new global::System.Collections.ObjectModel.Collection<global::Microsoft.UI.Xaml.Style>(); }
        object Activate_42_SelectorBar() { return new global::Microsoft.UI.Xaml.Controls.SelectorBar(); }
        object Activate_44_SelectorBarItem() { return new global::Microsoft.UI.Xaml.Controls.SelectorBarItem(); }
        object Activate_45_ItemContainer() { return new global::Microsoft.UI.Xaml.Controls.ItemContainer(); }
        object Activate_48_Expander() { return new global::Microsoft.UI.Xaml.Controls.Expander(); }
        object Activate_52_DataGridTextColumn() { return new global::CommunityToolkit.WinUI.UI.Controls.DataGridTextColumn(); }
        object Activate_57_DataGridTemplateColumn() { return new global::CommunityToolkit.WinUI.UI.Controls.DataGridTemplateColumn(); }
        object Activate_58_ZahlFeld() { return new global::Nebenkostenabrechnung.ZahlFeld(); }
        object Activate_60_TextFeld() { return new global::Nebenkostenabrechnung.TextFeld(); }
        object Activate_61_AuswahlBox() { return new global::Nebenkostenabrechnung.AuswahlBox(); }
        object Activate_64_DatumFeld() { return new global::Nebenkostenabrechnung.DatumFeld(); }
        object Activate_67_DropDownButton() { return new global::Microsoft.UI.Xaml.Controls.DropDownButton(); }
        object Activate_69_AbrechnungSeite() { return new global::Nebenkostenabrechnung.Ansichten.AbrechnungSeite(); }
        object Activate_71_EinstellungenSeite() { return new global::Nebenkostenabrechnung.Ansichten.EinstellungenSeite(); }
        object Activate_72_MieterSeite() { return new global::Nebenkostenabrechnung.Ansichten.MieterSeite(); }
        object Activate_73_VorschlagFeld() { return new global::Nebenkostenabrechnung.VorschlagFeld(); }
        object Activate_74_ObjektSeite() { return new global::Nebenkostenabrechnung.Ansichten.ObjektSeite(); }
        object Activate_75_VerwalterSeite() { return new global::Nebenkostenabrechnung.Ansichten.VerwalterSeite(); }
        object Activate_80_NavigationView() { return new global::Microsoft.UI.Xaml.Controls.NavigationView(); }
        object Activate_90_NavigationViewTemplateSettings() { return new global::Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings(); }
        object Activate_91_ProgressRing() { return new global::Microsoft.UI.Xaml.Controls.ProgressRing(); }
        object Activate_95_NavigationViewItem() { return new global::Microsoft.UI.Xaml.Controls.NavigationViewItem(); }
        object Activate_97_InfoBadge() { return new global::Microsoft.UI.Xaml.Controls.InfoBadge(); }
        object Activate_98_InfoBar() { return new global::Microsoft.UI.Xaml.Controls.InfoBar(); }
        object Activate_103_InfoBarTemplateSettings() { return new global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings(); }
        object Activate_104_MainWindow() { return new global::Nebenkostenabrechnung.MainWindow(); }
        object Activate_106_TreeViewNode() { return new global::Microsoft.UI.Xaml.Controls.TreeViewNode(); }

        void StaticInitializer_0_XamlControlsResources()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.XamlControlsResources).TypeHandle);
        }
        void StaticInitializer_4_ZahlText()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Nebenkostenabrechnung.ZahlText).TypeHandle);
        }
        void StaticInitializer_5_NichtNull()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Nebenkostenabrechnung.NichtNull).TypeHandle);
        }
        void StaticInitializer_6_SaldoFarbe()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Nebenkostenabrechnung.SaldoFarbe).TypeHandle);
        }
        void StaticInitializer_7_AbweichungFarbe()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Nebenkostenabrechnung.AbweichungFarbe).TypeHandle);
        }
        void StaticInitializer_8_WarnHintergrund()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Nebenkostenabrechnung.WarnHintergrund).TypeHandle);
        }
        void StaticInitializer_9_AlsText()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Nebenkostenabrechnung.AlsText).TypeHandle);
        }
        void StaticInitializer_10_DataGridColumnHeader()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.Primitives.DataGridColumnHeader).TypeHandle);
        }
        void StaticInitializer_14_DataGrid()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGrid).TypeHandle);
        }
        void StaticInitializer_16_DataGridSelectionMode()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode).TypeHandle);
        }
        void StaticInitializer_17_Enum()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Enum).TypeHandle);
        }
        void StaticInitializer_18_ValueType()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.ValueType).TypeHandle);
        }
        void StaticInitializer_19_DataGridHeadersVisibility()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility).TypeHandle);
        }
        void StaticInitializer_20_DataGridGridLinesVisibility()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility).TypeHandle);
        }
        void StaticInitializer_23_DataGridClipboardCopyMode()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode).TypeHandle);
        }
        void StaticInitializer_24_DataGridLength()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridLength).TypeHandle);
        }
    }
}

#pragma warning restore 1591
