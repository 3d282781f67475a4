/*
 * Draws a vertical progress line with one marker per car and moves each marker up the line by its
 * race fraction. Init runs on AddedToStage and creates the line and markers from the stage height.
 * Before that the marker list is empty, so UpdatePosition calls are ignored. Marker 0 is tinted
 * and added after the others so it draws on top.
 */
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Utils;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Utilities;
using Ixtarex.Aspects;

namespace UserInterface.Components.Racing
{
    [FastAccess(SetFast = true, GetFast = true, FieldDefaultScope = FastScope.Level, MethodDefaultScope = FastScope.Level)]
    public class RacingLineMap : ContainerControl
    {
        List<BitmapBase> _carPoints;
        Int32 _numberOfCar;
        RaceManager _racemanager;
        Rectangle _stageBounds;
        private Sprite _line;
        private float height;
        private float sizePoint;

        public RacingLineMap(Int32 numberOfCars, RaceManager racemanager) : base()
        {
            _carPoints = new List<BitmapBase>();
            _numberOfCar = numberOfCars;
            _racemanager = racemanager;
            AddedToStage += Init;
            MouseChildren = MouseEnabled = false;
        }

        void Init(object sender, EventArgs e)
        {
            _stageBounds = LocalViewport;
            // The line length leaves 60 units of the stage height free, and all marker positions
            // are measured from this value.
            height = Stage.Height - 10 - 50;
            _line = Draw.DrawLine(0, height, 5, 0xD3D3D3);
            AddChild(_line);
            for (int i = 0; i < _numberOfCar; i++)
            {
                _carPoints.Add(new BitmapBase());
                _carPoints.Last().Img = speed_control.minimap_point;
                _carPoints.Last().Width = 32;
                _carPoints.Last().X = -_carPoints.Last().Width / 2;
                _carPoints.Last().Y = height - _carPoints.Last().Height / 2;
                if (i == 0)
                {
                    _carPoints.Last().Tint(0xB53F2D, 100);
                }
                else
                {

                    AddChild(_carPoints.Last());
                }
            }
            AddChild(_carPoints.First());
            sizePoint = _carPoints.Last().Height / 2;
        }

        public void UpdatePosition(int index, float percentPos)
        {
            var point = _carPoints.ElementAtOrDefault(index);
            if (point != null)
            {
                // Maps 0 to the bottom and 1 to the top and centers the marker on the line. With
                // height 500, half-height 16 and percentPos 0.5, Y becomes 500 - 250 - 16 = 234.
                // An index outside the list is ignored.
                point.Y = height - height * percentPos - sizePoint;
            }
        }
    }
}
