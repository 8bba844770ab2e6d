/*
 * Tests pages pushed onto the Shell navigation stack inside a disposable AppSession. The
 * maintenance test turns the aircraft grid into text the way the user sees it and compares that
 * text with two expected rows. The new-item test fills in the page, taps Save or Cancel, then
 * checks whether the item reached the data store.
 */
using System;
using System.Collections;
using System.Linq;
using Launchpad.GALVADOR.Models;
using Launchpad.GALVADOR.Services;
using Launchpad.GALVADOR.Views;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xunit;

namespace Launchpad.Tests
{
    public class PushedPagesTests
    {
        [Fact]
        public void MaintenancePageLoadsTheOperatorsAircraft()
        {
            using (var s = new AppSession())
            {
                s.Login();
                Shell.Current.Navigation.PushAsync(new MaintenancePage());
                // PushAsync is not awaited, so the test waits on this condition until the pushed
                // page is current and its grid has at least one row.
                Assert.True(s.Until(() => s.Page is MaintenancePage page && s.Get<SfDataGrid>("dataGridAircraft").ItemsSource is IList rows && rows.Count > 0));
                var grid = s.Get<SfDataGrid>("dataGridAircraft");
                // Each row as the grid shows it: its columns' mapped values, dates in the column's format.
                var shown = ((IList)grid.ItemsSource).Cast<object>().Select(row => string.Join(" | ", grid.Columns.Select(c =>
                {
                    // Each column's MappingName must name a public property of the row type, or
                    // GetProperty returns null.
                    var value = row.GetType().GetProperty(c.MappingName).GetValue(row);
                    // Date columns with a Format give text like the 2027-01-31 expected below;
                    // every other value goes through Convert.ToString.
                    return c is GridDateTimeColumn d && d.Format != null && value is DateTime t ? t.ToString(d.Format) : Convert.ToString(value);
                }))).ToList();
                // Rows are compared in order, so the grid's row order is part of what is tested.
                Assert.Equal(new[]
                {
                    "ZT-UAV | Matrice 300 RTK | 100 hr inspection | 2027-01-31 | 100:00 | 92:55 | 1ZNBJ7R00C00XY",
                    "ZT-UAW | Mavic 3 Enterprise | 50 hr inspection | 2027-03-31 | 50:00 | 21:00 | 1581F5FHD22A"
                }, shown);
            }
        }

        [Theory]
        [InlineData("Save")]
        [InlineData("Cancel")]
        public void NewItemPageSavesToTheDataStoreOrCancels(string button)
        {
            using (var s = new AppSession())
            {
                // The current page is kept so that returning to it can be checked by reference
                // after the tap.
                var under = s.Page;
                // A 32-hex-digit GUID suffix keeps this item's text from matching items left by
                // other runs or by the other InlineData case.
                var text = "Prop guard cracked " + Guid.NewGuid().ToString("N");
                Shell.Current.Navigation.PushAsync(new NewItemPage());
                Assert.True(s.Until(() => s.Page is NewItemPage));
                AppSession.Views(s.Page).OfType<Entry>().Single().Text = text;
                AppSession.Views(s.Page).OfType<Editor>().Single().Text = "Replace before next flight";
                // Single makes the test fail unless exactly one button has the given text.
                AppSession.Views(s.Page).OfType<Button>().Single(b => b.Text == button).SendClicked();

                Assert.True(s.Until(() => s.Page == under), "the page did not go back");
                var items = DependencyService.Get<IDataStore<Item>>().GetItemsAsync().Result.Where(i => i.Text == text).ToList();
                // Save must leave exactly one item carrying the typed description, and Cancel must
                // leave none.
                if (button == "Save")
                    Assert.Equal("Replace before next flight", Assert.Single(items).Description);
                else
                    Assert.Empty(items);
            }
        }
    }
}
