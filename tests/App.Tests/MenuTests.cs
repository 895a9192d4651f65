/*
 * Builds the menu and toolbar view models through a MEF CompositionContainer that holds only
 * MenuViewModel and ToolBarsViewModel. Items are then added the way the shell adds them, and each
 * test clicks them by running the IResults that Execute yields. Actions append their names to ran,
 * and the asserts compare that list with the clicks. xunit creates a new instance per test, so
 * each test gets its own container and list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Resources;
using Caliburn.Micro;
using SignalStudio;
using SignalStudio.Framework.MainMenu;
using SignalStudio.Framework.MainMenu.Models;
using SignalStudio.Framework.ToolBars;
using SignalStudio.Framework.ToolBars.Models;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The menu and toolbars as the shell's constructor fills them, from the program's own exports.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// A new catalog per test instance, so exported singletons do not carry over from one test
        /// to the next.
        /// </summary>
        private readonly CompositionContainer container =
            new CompositionContainer(new TypeCatalog(typeof(MenuViewModel), typeof(ToolBarsViewModel)));

        private readonly List<string> ran = new List<string>();

        /// <summary>
        /// Runs what a click runs: the results of the item's Execute, in order.
        /// </summary>
        private static void Click(IEnumerable<IResult> results)
        {
            foreach (var result in results)
            {
                // Each result runs on its own fresh execution context, in the order Execute yields
                // them.
                result.Execute(new CoroutineExecutionContext());
            }
        }

        [Fact]
        public void MenuIsSharedAndTheShellsItemsGoUnderFileSystemAndHelp()
        {
            var menu = container.GetExportedValue<IMenu>();
            // The menu is exported as shared, so two requests return the same instance.
            Assert.Same(menu, container.GetExportedValue<IMenu>());
            Assert.Equal(new[] { "File", "System", "Tools", "Help" }, menu.Select(x => x.Name));

            menu.All.First(x => x.Name == "File").Add(
                new MenuItem("New").WithSync(() => ran.Add("New")).WithIcon("/Resources/Images/New16.png"),
                new MenuItem("Exit").WithSync(() => ran.Add("Exit")).WithIcon("/Resources/Images/Exit16.png"));
            var system = menu.All.First(x => x.Name == "System") as MenuItem;
            system.Add(new[] { "Home", "Capture" }.Select(n => new MenuItem(n) { IsCheckable = true }.WithSync(() => ran.Add(n))).ToArray());
            menu.All.First(x => x.Name == "Help").Add(new MenuItem("Contents"), new MenuItemSeparator(), new MenuItem("About"));

            // All lists each item before its children, depth first. The separator's Name is null.
            Assert.Equal(
                new[] { "File", "New", "Exit", "System", "Home", "Capture", "Tools", "Help", "Contents", null, "About" },
                menu.All.Select(x => x.Name));

            Click(((MenuItem)menu.All.First(x => x.Name == "Capture")).Execute());
            Click(((MenuItem)menu.All.First(x => x.Name == "Exit")).Execute());
            // About has no sync action, so clicking it adds nothing to ran.
            Click(((MenuItem)menu.All.First(x => x.Name == "About")).Execute());
            Assert.Equal(new[] { "Capture", "Exit" }, ran);

            // While busy the shell disables its file entries by name, found through All.
            menu.All.OfType<MenuItem>().Where(x => x.Name == "New").ToList().ForEach(x => x.IsEnabled = false);
            Assert.Equal(new[] { "New" }, menu.All.OfType<StandardMenuItem>().Where(x => !x.IsEnabled).Select(x => x.Name));
        }

        [Fact]
        public void ClickingACheckableItemPutsItsMarkBackToTheModel()
        {
            var item = new MenuItem("Home") { IsCheckable = true, IsChecked = true };
            var changed = new List<string>();
            item.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Executing an item that is already checked leaves it checked, but still raises
            // IsChecked.
            item.Execute();

            Assert.Contains("IsChecked", changed);
            Assert.True(item.IsChecked);
        }

        [Fact]
        public void SubItemChangedFollowsTheCurrentSubItemsOnly()
        {
            var tools = container.GetExportedValue<IMenu>().All.First(x => x.Name == "Tools") as MenuItem;
            // The shell's rule, with IsActive standing for Visibility (a WPF type).
            tools.SubItemChanged += (s, e) => tools.IsActive = tools.Children.Cast<StandardMenuItem>().Any(x => x.IsActive);
            var tool = new MenuItem("Tool");

            tools.Add(tool);
            tool.IsActive = false;
            Assert.False(tools.IsActive);
            tool.IsActive = true;
            Assert.True(tools.IsActive);

            // Once cleared, the tool is no longer a child, so its changes leave Tools as it is.
            tools.Children.Clear();
            tools.IsActive = true;
            tool.IsActive = false;
            Assert.True(tools.IsActive);
        }

        [Fact]
        public void FileToolBarComesFirstRunsItsActionsAndItsIconsAreInTheProgram()
        {
            var toolBars = container.GetExportedValue<IToolBars>();
            toolBars.Items.Add(new ToolBarModel { new ToolBarItemSeparator() });
            // Inserted at index 0 after the separator bar was added, so the file bar comes first
            // and the separator comes last in All.
            toolBars.Items.Insert(0, new ToolBarModel
            {
                new ToolBarItem("New").WithSync(() => ran.Add("New")).WithIcon("/Resources/Images/New16.png").WithToolTip("New"),
                new ToolBarItem("Open").WithSync(() => ran.Add("Open")).WithIcon("/Resources/Images/Open16.png").WithToolTip("Open Settings File"),
                new ToolBarItem("Save").WithSync(() => ran.Add("Save")).WithIcon("/Resources/Images/Save16.png").WithToolTip("Save Settings File"),
            });

            var items = toolBars.All.ToList();
            Assert.IsType<ToolBarItemSeparator>(items.Last());
            var buttons = items.OfType<ToolBarItem>().ToList();
            Assert.Equal(new[] { "New", "Open", "Save" }, buttons.Select(x => x.Name));
            Assert.Equal("Open Settings File", buttons[1].ToolTip);
            buttons.ForEach(x => Click(x.Execute()));
            Assert.Equal(new[] { "New", "Open", "Save" }, ran);

            using (var stream = typeof(MenuViewModel).Assembly.GetManifestResourceStream("App.g.resources"))
            using (var reader = new ResourceReader(stream))
            {
                var names = reader.Cast<DictionaryEntry>().Select(x => (string)x.Key).ToList();
                // WPF resources are keyed by lower-case path without the leading slash. For
                // example, "/Resources/Images/New16.png" becomes "resources/images/new16.png".
                Assert.All(buttons, x => Assert.Contains(x.IconSource.TrimStart('/').ToLowerInvariant(), names));
            }
        }

        [Theory]
        [InlineData(1.2345674, 1.234567)]
        [InlineData(-1.2345676, -1.234568)]
        [InlineData(double.MaxValue, double.MaxValue)]
        public void DisplayedDoublesAreRoundedToTheMillionth(double value, double expected)
        {
            // DoubleValueConverter's rule; the converter itself needs WPF.
            Assert.Equal(expected, value.Clip(double.MinValue, double.MaxValue, 0.000001), 12);
        }
    }
}
