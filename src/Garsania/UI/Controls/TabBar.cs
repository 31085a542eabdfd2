using System;
using System.Collections.Generic;
using FalconUI.Utils;
using Xamarin.Forms;

namespace Garsania.UI.Controls
{
    /// <summary>
    /// A row of tabs; tab i shows ActiveTabs[i] while it is the active tab and InactiveTabs[i]
    /// otherwise. Tapping another tab makes it active and raises TabChanged; tapping the active tab
    /// raises ActiveTabReselected. Setting ActiveTab from code only moves the highlight.
    /// </summary>
    public class TabBar : ContentView
    {
        public static readonly BindableProperty KeepSameSizeTabsProperty = BindableProperty.Create(
            "KeepSameSizeTabs", typeof(bool), typeof(TabBar), true,
            propertyChanged: (bindable, oldValue, newValue) => ((TabBar)bindable).BuildTabs());

        public event EventHandler<EventArgs<int>> TabChanged;
        public event EventHandler<EventArgs<int>> ActiveTabReselected;

        List<View> activeTabs = new List<View>();
        List<View> inactiveTabs = new List<View>();
        List<Grid> tabCells = new List<Grid>();
        int activeTab;
        Color tabBackgroundColor = Color.Transparent;

        public List<View> ActiveTabs
        {
            get { return activeTabs; }
            set { activeTabs = value; BuildTabs(); }
        }

        public List<View> InactiveTabs
        {
            get { return inactiveTabs; }
            set { inactiveTabs = value; BuildTabs(); }
        }

        public int ActiveTab
        {
            get { return activeTab; }
            set { activeTab = value; ShowActiveTab(); }
        }

        public Color TabBackgroundColor
        {
            get { return tabBackgroundColor; }
            set
            {
                tabBackgroundColor = value;
                foreach (var cell in tabCells)
                    cell.BackgroundColor = value;
            }
        }

        /// <summary>
        /// Equal star columns, or columns sized to their tabs when KeepSameSizeTabs is false.
        /// </summary>
        void BuildTabs()
        {
            var grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            // Old cells let go of the tab views so the new cells can take them.
            foreach (var oldCell in tabCells)
                oldCell.Children.Clear();
            tabCells.Clear();
            int count = Math.Max(activeTabs.Count, inactiveTabs.Count);
            for (int i = 0; i < count; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (bool)GetValue(KeepSameSizeTabsProperty) ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
                var cell = new Grid { BackgroundColor = tabBackgroundColor };
                if (i < activeTabs.Count)
                    cell.Children.Add(activeTabs[i]);
                if (i < inactiveTabs.Count)
                    cell.Children.Add(inactiveTabs[i]);
                int index = i;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => OnTabTapped(index);
                cell.GestureRecognizers.Add(tap);
                grid.Children.Add(cell, i, 0);
                tabCells.Add(cell);
            }
            Content = grid;
            ShowActiveTab();
        }

        void ShowActiveTab()
        {
            for (int i = 0; i < activeTabs.Count; i++)
                activeTabs[i].IsVisible = i == activeTab;
            for (int i = 0; i < inactiveTabs.Count; i++)
                inactiveTabs[i].IsVisible = i != activeTab;
        }

        void OnTabTapped(int index)
        {
            if (index == activeTab)
            {
                ActiveTabReselected?.Invoke(this, new EventArgs<int>(index));
                return;
            }
            ActiveTab = index;
            TabChanged?.Invoke(this, new EventArgs<int>(index));
        }
    }
}
