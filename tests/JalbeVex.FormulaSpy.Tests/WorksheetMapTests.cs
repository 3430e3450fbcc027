/*
 * Tests the worksheet map control inside its container: clicks and hovering at two zoom levels,
 * and how the zoom slider, the mouse wheel and the map stay in step. The tests reach the control's
 * mouse handlers and private fields by reflection. Field reads a private instance field, Call
 * invokes a private instance method declared on the given type, and Mouse sends a left-button
 * click or move to one of Control's protected handlers at a point.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using JalbeVex.CommonForExcelAddins.Forms.Controls;
using WorksheetMapping;
using Xunit;

namespace JalbeVex.FormulaSpy.Tests
{
    public class WorksheetMapTests
    {
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private static void Call(object owner, Type type, string method, params object[] arguments)
        {
            type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, arguments);
        }

        private static void Mouse(UcWorksheetMap map, string handler, int x, int y)
        {
            Call(map, typeof(Control), handler, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        [Fact]
        public void ClicksGiveTheCellAndItsMarkersAtEachZoomAndHoveringShowsTheAddress()
        {
            var container = new UcWorksheetMapContainer();
            var map = Field<UcWorksheetMap>(container, "ucWorksheetMap1");
            // One marker at 2 in the first list and one at 4 in the second, on a map of 30 by 20
            // cells.
            container.Init(new List<UcWorksheetMap.MapItem> { new UcWorksheetMap.MapItem(2) }, new List<UcWorksheetMap.MapItem> { new UcWorksheetMap.MapItem(4) }, 30, 20);
            var seen = new List<string>();
            container.OnCellClick += cell => seen.Add(cell.Column() + "," + cell.Row());
            container.OnMarkerClick += item => seen.Add("marker " + item.Position);
            // At the starting zoom of 10, 25 and 45 give column 2 and row 4, counting from zero;
            // the cell event fires, then the markers at 2 and 4.
            Mouse(map, "OnMouseClick", 25, 45);
            Mouse(map, "OnMouseMove", 25, 45);
            // Hovering at the same point sets the tooltip to C5, the same cell counted from one.
            string tip = Field<ToolTip>(container, "toolTip").GetToolTip(map);
            map.SetZoom(4);
            // At zoom 4 the same point gives 25/4 and 45/4, that is column 6 and row 11.
            Mouse(map, "OnMouseClick", 25, 45);
            // An x of 125 is past the 121-pixel width, so this click raises nothing.
            Mouse(map, "OnMouseClick", 125, 45);
            // 109/4 gives column 27 and row 0, which the tooltip shows as AB1.
            Mouse(map, "OnMouseMove", 109, 0);

            Assert.Equal(new[] { "2,4", "marker 2", "marker 4", "6,11" }, seen);
            Assert.Equal("C5 AB1", tip + " " + Field<ToolTip>(container, "toolTip").GetToolTip(map));
            // At zoom 4, the 30 by 20 cells give 30*4+1 by 20*4+1 pixels.
            Assert.Equal(new System.Drawing.Size(121, 81), map.ClientSize);
        }

        [Fact]
        public void TheSliderTheWheelAndTheMapAgreeOnTheZoomWithinOneTo25()
        {
            var container = new UcWorksheetMapContainer();
            var map = Field<UcWorksheetMap>(container, "ucWorksheetMap1");
            var slider = Field<TrackBar>(container, "trackBar1");
            // Slider and map both start at 10.
            string seen = slider.Value + "=" + map.GetZoom();
            slider.Value = 24;
            // The scroll handler copies the slider's value to the map.
            Call(container, container.GetType(), "trackBar1_Scroll", slider, EventArgs.Empty);
            seen += " " + slider.Value + "=" + map.GetZoom();
            // Two wheel notches up from 24 stop at 25, the top of the range.
            for (int i = 0; i < 2; i++)
                Call(container, container.GetType(), "UcWorksheetMapContainer_MouseWheel", slider, new HandledMouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
            seen += " " + slider.Value + "=" + map.GetZoom();
            // A notch down sent from the container still leaves the map and label at 25, as the
            // asserts after it show.
            Call(container, container.GetType(), "UcWorksheetMapContainer_MouseWheel", container, new HandledMouseEventArgs(MouseButtons.None, 0, 0, 0, -120));

            Assert.Equal("10=10 24=24 25=25", seen);
            Assert.Equal(25, map.GetZoom());
            Assert.Equal("Zoom (25):", Field<Label>(container, "label1").Text);
        }
    }
}
