/*
 * Draws a square track minimap from the track's image and places a marker for each car by
 * converting its world position, relative to the race's start line, into map pixels. Init runs on
 * AddedToStage; it reads the track from the race manager, sizes the image to the requested width
 * and creates the markers. Before Init the marker list is empty, so updates are ignored. Markers
 * other than index 0 are tinted, and marker 0 is added last so it draws above them.
 */
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Utilities;
using Ixtarex.Aspects;
using Track = Game.Data.Track;

namespace UserInterface.Components.Racing
{
    [FastAccess(SetFast = true, GetFast = true, FieldDefaultScope = FastScope.Level, MethodDefaultScope = FastScope.Level)]
    public class RacingMiniMap : ContainerControl
    {
        List<BitmapBase> _carPoints;
        Int32 _numberOfCar;
        RaceManager _racemanager;
        Rectangle _stageBounds;
        BitmapBase _splineLine;
        Track _currentTrack;
        private float _height;
        private float _sizePoint;
        private BitmapBase _startingLine;
        private Vector2 _posOfStartLine2D;
        private float _ratio2D3D = 1.711f;
        private float _scaleRatio = 1;
        private float _width;

        public Track CurrentTrack { get => _currentTrack; }
        public float WidthMinimap { get => _width; set => _width = value; }

        public RacingMiniMap(Int32 numberOfCars, RaceManager racemanager, float width = 512f) : base()
        {
            _carPoints = new List<BitmapBase>();
            _numberOfCar = numberOfCars;
            _racemanager = racemanager;
            _width = width;
            AnchorBounds = new Rectangle(0,0,_width, _width);
            AddedToStage += Init;
            MouseChildren = MouseEnabled = false;
        }

        void Init(object sender, EventArgs e)
        {
            _stageBounds = LocalViewport;
            _currentTrack = _racemanager.RaceInformations.Item3.Track;
            _ratio2D3D = _currentTrack.MinimapRatio;
            _height = Stage.Height - 50;
            
            _splineLine = new BitmapBase();
            _splineLine.Img = _currentTrack?.MinimapImg;
            // This must run before the width is overwritten below, because it compares the image's
            // own width with the target width. A 1024-wide image shown at 512 gives a scale of
            // 0.5.
            _scaleRatio = _width / _splineLine.Width;
            _splineLine.Width = _width;
            _splineLine.Height = _width;
            _splineLine.X = 0;
            _splineLine.Y = 0;
            AddChild(_splineLine);
            // The track's start coordinates are multiplied by the map width, so they act as
            // fractions of it.
            _posOfStartLine2D = new Vector2(_width * _currentTrack.MinimapStartPosX, _width * _currentTrack.MinimapStartPosY);
            for (int i = 0; i < _numberOfCar; i++)
            {
                _carPoints.Add(new BitmapBase());
                _carPoints.Last().Img = speed_control.minimap_point;
                _carPoints.Last().Width = 28;
                _carPoints.Last().Height = 28;
                _carPoints.Last().X = -_carPoints.Last().Width / 2;
                _carPoints.Last().Y = _height - _carPoints.Last().Height / 2;
                if (i != 0)
                {
                    _carPoints.Last().Tint(0xB53F2D, 100);
                    AddChild(_carPoints.Last());
                }

            }

            AddChild(_carPoints.First());
            _sizePoint = _carPoints.Last().Height / 2;
        }

        public Vector2 GetPositionOnMiniMap(Vector3 worldPos)
        {
            // World X and Z offsets from the start line become map offsets, with Z negated, and
            // each is multiplied by the track ratio and the image scale. With ratio 2 and scale
            // 0.5, a car 10 units along X from the start line sits 10 pixels right of the start
            // point.
            var shift2dPos = new Vector2((worldPos-_racemanager.StartLinePosition).X * _ratio2D3D* _scaleRatio, (_racemanager.StartLinePosition-worldPos).Z * _ratio2D3D*_scaleRatio);
            return _posOfStartLine2D + shift2dPos;
        }

        public void UpdatePosition(int index, Vector3 worldPos)
        {
            var point = _carPoints.ElementAtOrDefault(index);
            if (point != null)
            {
                var mPoint = GetPositionOnMiniMap(worldPos);
                point.X = mPoint.X - _carPoints.Last().Width / 2;
                // Y is flipped against the image height, and subtracting the marker's half size
                // centers it on the computed point.
                point.Y = _splineLine.Height - mPoint.Y - _carPoints.Last().Height / 2;
 
            }
        }

    }
}
