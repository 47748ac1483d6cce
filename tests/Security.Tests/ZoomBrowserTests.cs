/*
 * Drives the example site's Zoom page in headless Chromium through Selenium and checks the
 * viewer's client side: a zoom done by callback, a drag that pans, two viewers on one page, and a
 * click raised on the server. Browser is a class fixture, so all tests in ZoomBrowserTests share
 * one browser. For that reason the test class constructor navigates to Zoom.aspx again before each
 * test and waits for Zoom1's client object and its first tile. Tests work with the page mostly
 * through Script, which runs JavaScript and returns its value, and WaitFor, which polls a
 * JavaScript condition. ExampleSite, the other fixture, starts the site the page comes from.
 */
using System;
using System.IO;
using System.Linq;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.UI;
using Xunit;

namespace Security.Tests
{
    /// <summary>Headless Chromium (Debian's chromium and chromedriver) on the example site.</summary>
    public sealed class Browser : IDisposable
    {
        /// <summary>
        /// The browser session that Dispose quits; tests navigate, find elements and read console
        /// logs through it.
        /// </summary>
        public readonly ChromeDriver Driver;

        public Browser()
        {
            var options = new ChromeOptions { BinaryLocation = "/usr/bin/chromium" };
            // The window size fixes the viewport at 800 by 600, so the 480 by 360 viewer fits and
            // has room for the drag and click below.
            options.AddArguments("--headless", "--no-sandbox", "--disable-gpu", "--disable-quic", "--no-first-run", "--disable-background-networking",
                "--disable-component-update", "--disable-sync", "--window-size=800,600", "--user-data-dir=" + TestEnvironment.NewFolder("chromium"));
            // Without browser logging at every level, ScriptErrors would have no console entries
            // to read.
            options.SetLoggingPreference(LogType.Browser, LogLevel.All);
            // Chromedriver is taken from /usr/bin by name rather than looked up on the path.
            Driver = new ChromeDriver(ChromeDriverService.CreateDefaultService("/usr/bin", "chromedriver"), options);
        }

        /// <summary>
        /// Selenium maps the script's return value to .NET types: whole numbers come back as long,
        /// arrays as ReadOnlyCollection&lt;object&gt; and booleans as bool, which is why the tests
        /// cast the results as they do.
        /// </summary>
        public object Script(string script) => ((IJavaScriptExecutor)Driver).ExecuteScript(script);

        /// <summary>
        /// The condition is wrapped as "return condition;" and polled until it converts to true, so
        /// a null or undefined result counts as false; after 20 seconds WebDriverWait throws and
        /// the test fails.
        /// </summary>
        public void WaitFor(string condition) =>
            new WebDriverWait(Driver, TimeSpan.FromSeconds(20)).Until(d => Convert.ToBoolean(Script("return " + condition + ";")));

        /// <summary>The console's errors, but for the missing favicon.</summary>
        public string[] ScriptErrors() =>
            Driver.Manage().Logs.GetLog(LogType.Browser).Where(e => e.Level == LogLevel.Severe && !e.Message.Contains("favicon")).Select(e => e.Message).ToArray();

        /// <summary>
        /// Quits the browser and its chromedriver process once the class's tests are done.
        /// </summary>
        public void Dispose() => Driver.Quit();
    }

    /// <summary>
    /// Each test starts on a fresh load of Zoom.aspx, but the browser and its profile carry over
    /// from earlier tests.
    /// </summary>
    public class ZoomBrowserTests : IClassFixture<ExampleSite>, IClassFixture<Browser>
    {
        readonly Browser browser;

        public ZoomBrowserTests(ExampleSite site, Browser browser)
        {
            this.browser = browser;
            browser.Driver.Navigate().GoToUrl(ExampleSite.Url + "Zoom.aspx");
            // Zoom1_obj must exist and at least one pwzTile image must be in the page before a
            // test may call into the viewer.
            browser.WaitFor("typeof(Zoom1_obj) == 'object' && Zoom1_obj != null && document.querySelectorAll('img.pwzTile').length > 0");
        }

        /// <summary>
        /// viewer is a CSS selector prefix ending in a space, such as "#New ", so only that
        /// viewer's tiles are read; the empty default reads every tile. A tile that is not complete
        /// or has zero width reports 'unloaded', so a later source match fails on it.
        /// </summary>
        string[] TileSources(string viewer = "") => ((System.Collections.ObjectModel.ReadOnlyCollection<object>)browser.Script(
            "return Array.prototype.map.call(document.querySelectorAll('" + viewer + "img.pwzTile'), function (i) { return i.complete && i.naturalWidth > 0 ? i.src : 'unloaded'; });")).Cast<string>().ToArray();

        [Fact]
        public void ZoomingInIsACallbackWhoseReplyLoadsTheNewLevelsTiles()
        {
            // The window.pwSamePage flag is lost if the page is reloaded, so finding it still true
            // at the end shows the zoom was a callback, not a navigation.
            browser.Script("window.pwSamePage = true; Zoom1_obj.zoomIn(null, null);");
            // A server level above 0 and no pending poll mean the callback's reply has been
            // applied.
            browser.WaitFor("Zoom1_obj.serverZ > 0 && Zoom1_obj.polling == null");
            // Waits until every tile has loaded at 150 pixels wide, the tile size used in the tile
            // names.
            browser.WaitFor("Array.prototype.every.call(document.querySelectorAll('img.pwzTile'), function (i) { return i.complete && i.naturalWidth == 150; })");

            Assert.Equal(true, browser.Script("return window.pwSamePage;"));
            // The level is padded to three digits, e.g. serverZ 5 gives "005", and tile names
            // start with it, as in /005 followed by nine digits and 060df.jpg.
            string level = ((long)browser.Script("return Zoom1_obj.serverZ;")).ToString().PadLeft(3, '0');
            Assert.All(TileSources(), src => Assert.Matches("/" + level + "\\d{9}060df\\.jpg", src));
            // After zooming in, the level is wider than the 480-pixel viewer.
            Assert.True((long)browser.Script("return Zoom1_obj.levelWidth;") > 480);
            Assert.Empty(browser.ScriptErrors());
        }

        [Fact]
        public void ADragPansTheViewAndThePositionSurvivesAPostback()
        {
            // Zooming in first gives the level more width than the viewer, so the drag can move
            // the view.
            browser.Script("Zoom1_obj.zoomIn(null, null);");
            browser.WaitFor("Zoom1_obj.serverZ > 0 && Zoom1_obj.polling == null");
            long x = (long)browser.Script("return Zoom1_obj.x;");
            IWebElement viewer = browser.Driver.FindElement(By.Id("Zoom1"));
            // Two steps of (-30, -20) drag the pointer 60 pixels left and 40 up while the button
            // is held.
            new Actions(browser.Driver).MoveToElement(viewer).ClickAndHold().MoveByOffset(-30, -20).MoveByOffset(-30, -20).Release().Perform();
            long dragged = (long)browser.Script("return Zoom1_obj.x;");
            // A drag to the left lowers Zoom1_obj.x.
            Assert.True(dragged < x);

            // Refresh posts the form back, so the page is reloaded and has to be waited for as in
            // the constructor.
            browser.Driver.FindElement(By.Id("Refresh")).Click();
            browser.WaitFor("typeof(Zoom1_obj) == 'object' && Zoom1_obj != null && document.querySelectorAll('img.pwzTile').length > 0");
            // The x position after the postback equals the one the drag left, so the pan fields
            // carried it to the server and back.
            Assert.Equal(dragged, (long)browser.Script("return Zoom1_obj.x;"));
        }

        [Fact]
        public void TwoZoomsOnDifferentImagesEachDrawTheirOwnTiles()
        {
            // The sample's tiles at the first level are made by the fixture's page; the other image is new.
            browser.WaitFor("Array.prototype.every.call(document.querySelectorAll('img.pwzTile'), function (i) { return i.complete && i.naturalWidth > 0; })");
            // A copy of the sample under a unique name has no tile folder yet, so its tiles have
            // to be cut for this page.
            string other = Path.Combine(TestEnvironment.NewFolder("zoom-image"), "other" + Guid.NewGuid().ToString("N") + ".png");
            File.Copy(Path.Combine(TestEnvironment.Root, "site", "images", "sample.png"), other);
            // The throwaway page holds two viewers: New shows the copy and Seen shows the sample.
            using (var page = new SitePage(ZoomTests.Register + "<html><body><form id=\"form1\" runat=\"server\">" +
                "<pw:Zoom id=\"New\" runat=\"server\" SourceImage=\"" + other + "\" Width=\"480\" Height=\"360\" />" +
                "<pw:Zoom id=\"Seen\" runat=\"server\" SourceImage=\"images/sample.png\" Width=\"480\" Height=\"360\" /></form></body></html>"))
            {
                browser.Driver.Navigate().GoToUrl(ExampleSite.Url + page.Url);
                // Seen_obj is created and New has at least one tile in the page.
                browser.WaitFor("typeof(Seen_obj) == 'object' && Seen_obj != null && document.querySelectorAll('#New img.pwzTile').length > 0");
                // Only waits until the tiles are complete. A tile that failed to load shows up as
                // 'unloaded' in TileSources and fails the check below.
                browser.WaitFor("Array.prototype.every.call(document.querySelectorAll('img.pwzTile'), function (i) { return i.complete; })");

                // Each pair is a viewer id and the tile folder its sources must name: the file
                // name without extension plus "_png/", e.g. other<32 hex digits>.png gives
                // other<32 hex digits>_png/.
                foreach (string[] viewer in new[] { new[] { "New", Path.GetFileNameWithoutExtension(other) + "_png/" }, new[] { "Seen", "sample_png/" } })
                    Assert.All(TileSources("#" + viewer[0] + " "), src => Assert.Contains(viewer[1], src));
            }
        }

        [Fact]
        public void AClickRaisesLocationClickOnTheServer()
        {
            // The click lands on the viewer element through Actions, as a user's would.
            IWebElement viewer = browser.Driver.FindElement(By.Id("Zoom1"));
            new Actions(browser.Driver).MoveToElement(viewer, 0, 0).Click().Perform();
            // The click's callback has finished once pwManager is no longer busy.
            browser.WaitFor("!pwManager.busy");

            browser.Driver.FindElement(By.Id("Refresh")).Click();
            // The click returns before the postback's page has replaced this one.
            browser.WaitFor("document.getElementById('Clicked').textContent != ''");
            // The label is filled on the server from the LocationClick event, with two
            // whole-number image coordinates.
            Assert.Matches("^Clicked at \\d+, \\d+ of the image$", browser.Driver.FindElement(By.Id("Clicked")).Text);
        }
    }
}
