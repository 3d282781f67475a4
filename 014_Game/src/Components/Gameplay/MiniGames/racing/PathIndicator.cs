/*
 * Rebuilds a path mesh as a strip of shapes that can be shown partly and tinted, for the racing
 * mini game. On creation it copies the triangles and texture coordinates of the first mesh it
 * finds below its object, hides that mesh, and draws a new mesh on a child object instead. Each
 * UpdateVisiblity variant takes a start shape and a shape count, converts them to vertex offsets,
 * copies that window of source vertices (wrapping past the end) into a reused vertex array,
 * colours it, and replaces the new mesh's single part. The IFastAccess members read and write
 * fields by numeric token and level.
 */
using Game.Components.Graphics._2D;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using System.Linq;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;

namespace Game.Components.Gameplay.MiniGames.racing
{
    /// <summary>
    /// Component that shows a chosen run of shapes from a path mesh, coloured per shape or per
    /// vertex.
    /// </summary>
    [FastAccessTypes.Ignore]
    public class PathIndicator : Component, IFastAccess
    {
        /// <summary>
        /// Both texture paths and RenderingLayer are read only in OnCreate, so changing them later
        /// does not alter the materials or layer already in use.
        /// </summary>
        public string TexturePath { get; set; } = "3d/SpecialEvent/Racing/SplineTest/textures/chevrons.tga";
        public string TexturePathGlow { get; set; } = "3d/CareerMap/textures/Glow.png";
       
        public int StartShapeId { get; set; } = 0;
        /// <summary>
        /// Count used by the Test verbs; the update methods take their own count.
        /// </summary>
        public int NumberOfShapes { get; set; } = 6;
        public bool ShowVerticeNumber { get; set; } = false;
        /// <summary>
        /// Every index conversion multiplies or divides by this value. In a triangle list, 6
        /// vertices per shape is two triangles.
        /// </summary>
        public int NumberOfVerticesByShape { get; set; } = 6;
        public int RenderingLayer { get; set; } = 10;

        /// <summary>
        /// Flat triangle list copied from the source mesh: every three entries form a triangle, and
        /// each shape is NumberOfVerticesByShape consecutive entries.
        /// </summary>
        private Vector3[] _vertices;
        /// <summary>
        /// Texture coordinates that run parallel to _vertices, index for index.
        /// </summary>
        private Vector2[] _verticesTexCoord;


        /// <summary>
        /// Working vertex buffer shared by all update methods. Setting it to null makes the next
        /// update allocate it again.
        /// </summary>
        private VertexPCT[] vertices;

        private MeshPart<VertexPCT> _part;
        private MeshComponent _meshComponent;

        private MeshComponent _meshComponent2;

        /// <summary>
        /// Shape count of the last UpdateVisiblity2 or UpdateVisiblity3 call. A repeated count
        /// makes those two methods return without redrawing. UpdateVisiblity neither reads nor
        /// writes it.
        /// </summary>
        private int _lastNumberOfShapesRequested = -1;
        private Material newMat;
        private Material glowMat;

        public GameObject newPath { get; set; }


        /// <summary>
        /// Null-conditional disposal, because the materials exist only if OnCreate found a mesh.
        /// </summary>
        protected override void OnDestroy()
        {
            newMat?.Dispose();
            glowMat?.Dispose();
            base.OnDestroy();
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            // Uses the first MeshComponent found in the Leaf direction. If none is found, every
            // field below stays null, and the update methods depend on these fields being set.
            _meshComponent = GameObject.FindComponents<MeshComponent>(Game.Utils.Extensions.GameExt.FindDirection.Leaf).FirstOrDefault();
            if (_meshComponent != null)
            {
                _vertices = _meshComponent.GetAllTriangles();
                _verticesTexCoord = _meshComponent.GetAllTrianglesTexCoord0();
                newPath = GameObject.AddGameObject();
                _meshComponent2 = newPath.AddComponent<MeshComponent>();
                // The original mesh is hidden so only the rebuilt mesh on newPath is drawn.
                _meshComponent.GameObject.Enabled = false;

                newPath.RenderLayers = "0";
                _meshComponent2.RenderingLayer = RenderingLayer;
                // The generated child is rebuilt at run time, so it is kept out of saved data.
                newPath.CanSave = false;

                newMat = Material.FromFile("Shaders/Standard.bdae");
                newMat.CurrentTechnique = "BaseVertexColorAlpha";
                newMat.Name = "ChevronsMat";

                newMat.GetParameter("DiffuseSampler").SetTexture(TexturePath);

                // Second material using the same shader and technique but the glow texture. Only
                // UpdateVisiblity3 draws with it.
                glowMat = Material.FromFile("Shaders/Standard.bdae");
                glowMat.CurrentTechnique = "BaseVertexColorAlpha";
                glowMat.Name = "ChevronsMat";

                glowMat.GetParameter("DiffuseSampler").SetTexture(TexturePathGlow);
            }
        }

        /// <summary>
        /// Debug verb: dropping the buffer forces UpdateVisiblity to take its first-fill path, so
        /// colours are set directly instead of blended.
        /// </summary>
        [Verb]
        public void Test()
        {
            vertices = null;
            UpdateVisiblity(StartShapeId, NumberOfShapes, Color32.Red, Color32.Red, Color32.Red, Color32.Red);
        }


        [Verb]
        public void Test2()
        {
            // Dropping the buffer does not clear _lastNumberOfShapesRequested, so a repeated
            // NumberOfShapes still returns early in UpdateVisiblity2.
            vertices = null;
            UpdateVisiblity2(StartShapeId, NumberOfShapes, Color32.Red);
        }

        [Verb]
        public void ShowNumberOfShape()
        {
        }
        /// <summary>
        /// Integer division, so a trailing partial shape is not counted. For example, 62 vertices
        /// with 6 per shape gives 10.
        /// </summary>
        public int GetNumberOfShape()
        {
            return _vertices.Length / NumberOfVerticesByShape;
        }

        /// <summary>
        /// Maps progress to a shape index by scaling the shape count. With 10 shapes, progress 0.44
        /// gives 4.4, which rounds to 4.
        /// </summary>
        public int GetShapeId(float progress)
        {
            var value = GetNumberOfShape() * progress;
            return GameMath.RoundInt(value);
        }

        /// <param name="startShapeId">shape index</param>
        /// <param name="numberOfShapes">number of shape to make visible</param>
        /// <param name="color">color</param>
        public void UpdateVisiblity2(int startShapeId, int numberOfShapes, Color32 color)
        {
            // The early return compares only the count, so a new startShapeId or colour with the
            // same count does not redraw.
            if (_vertices.Length == 0 || numberOfShapes == _lastNumberOfShapesRequested)
            {
                return;
            }
            _lastNumberOfShapesRequested = numberOfShapes;

            // Turns the shape index into a vertex offset, clamped to the start of the last full
            // shape. With 60 vertices and 6 per shape, shape 3 becomes 18, and shape 12 becomes
            // 54.
            startShapeId = GameMath.Min(startShapeId * NumberOfVerticesByShape, _vertices.Length - NumberOfVerticesByShape);
            int numberOfVerticesToShow = GameMath.Min(numberOfShapes * NumberOfVerticesByShape, _vertices.Length);

            if (vertices == null)
            {
                // Sized to the whole source mesh, so any count up to the clamp fits.
                vertices = new VertexPCT[_vertices.Length];
            }

            // The mesh keeps one part: old parts are removed and a fresh one is sized to the
            // vertices about to be sent.
            _meshComponent2.ClearParts();

            _meshComponent2.AllowImplicitBoundingBoxUpdate = true;
            _part = _meshComponent2.AddPart<VertexPCT>(PrimitiveType.TriangleList, numberOfVerticesToShow, 0, newMat);

            for (int index = 0; index < numberOfVerticesToShow; index++)
            {
                // Modulo wraps the window past the end of the path. Offset 54 plus index 10 reads
                // source vertex 4.
                int currentVerticeShapeIndex = (startShapeId + index) % _vertices.Length;
                vertices[index].Position = _vertices[currentVerticeShapeIndex];

                if (ShowVerticeNumber)
                {
                    // Debug path: finds or creates a root holder object, then one child per vertex
                    // index placed at that vertex.
                    var objDebug = GameApplication.Instance.World.Root.FindObject("tempsDbgGo");
                    if (objDebug == null)
                    {
                        objDebug = GameApplication.Instance.World.Root.AddGameObject(name: "tempsDbgGo");
                    }
                  
                    var debugObject = objDebug.GetChildByName($"PathIndicator-{index}");
                    if (debugObject == null)
                    {
                        debugObject = objDebug.AddGameObject(name: $"PathIndicator-{index}");
                    }
                    debugObject.WorldPosition = _vertices[currentVerticeShapeIndex];
                }
                vertices[index].Color = color;
            }

            // Triangle list, so three vertices per primitive. 36 vertices give 12 triangles.
            _part.PrimitiveCount = numberOfVerticesToShow / 3;
            // Only the visible prefix is sent, even though the buffer may be larger.
            _part.SetVertices(vertices.Take(numberOfVerticesToShow).ToArray());

            _meshComponent2.UpdateBoundingBox();
        }

        /// <summary>
        /// Like UpdateVisiblity2, but draws with the glow material, copies texture coordinates, and
        /// colours a leading run cyan and the rest red.
        /// </summary>
        public void UpdateVisiblity3(int startShapeId, int numberOfShapes, int numberOfShapesBlue)
        {
            if (_vertices.Length == 0 || numberOfShapes == _lastNumberOfShapesRequested)
            {
                return;
            }
            // Stored before the zero check below, so a zero count is remembered even though
            // nothing is redrawn.
            _lastNumberOfShapesRequested = numberOfShapes;

            startShapeId = GameMath.Min(startShapeId * NumberOfVerticesByShape, _vertices.Length - NumberOfVerticesByShape);
            int numberOfVerticesToShow = GameMath.Min(numberOfShapes * NumberOfVerticesByShape, _vertices.Length);
            int numberOfVerticesToShowBlue = GameMath.Min(numberOfShapesBlue * NumberOfVerticesByShape, _vertices.Length);


            if (numberOfVerticesToShow <= 0)
                return;


            if (vertices == null)
            {
                vertices = new VertexPCT[_vertices.Length];
            }

            _meshComponent2.ClearParts();

            _meshComponent2.AllowImplicitBoundingBoxUpdate = true;
            _part = _meshComponent2.AddPart<VertexPCT>(PrimitiveType.TriangleList, numberOfVerticesToShow, 0, glowMat);



            for (int index = 0; index < numberOfVerticesToShow; index++)
            {
                int currentVerticeShapeIndex = (startShapeId + index) % _vertices.Length;
                vertices[index].Position = _vertices[currentVerticeShapeIndex];
                vertices[index].Texture = _verticesTexCoord[currentVerticeShapeIndex];
                // The comparison includes the boundary vertex. With 2 blue shapes of 6 vertices,
                // indices 0 to 12 are cyan, 13 vertices in all.
                vertices[index].Color = index <= numberOfVerticesToShowBlue ? Color32.Cyan : Color32.Red;
            }

            _part.PrimitiveCount = numberOfVerticesToShow / 3;
            _part.SetVertices(vertices.Take(numberOfVerticesToShow).ToArray());

            _meshComponent2.UpdateBoundingBox();
        }

        /// <param name="startShapeId">shape index</param>
        /// <param name="numberOfShapes">number of shape to make visible</param>
        public void UpdateVisiblity(int startShapeId, int numberOfShapes, Color32 startColor, Color32 Color1, Color32 Color2, Color32 Color3)
        {
            if (_vertices.Length == 0)
            {
                return;
            }

            // Same offset clamp as UpdateVisiblity2. This method has no repeated-count check and
            // redraws on every call.
            startShapeId = GameMath.Min(startShapeId * NumberOfVerticesByShape, _vertices.Length - NumberOfVerticesByShape);
            int numberOfVerticesToShow = GameMath.Min(numberOfShapes * NumberOfVerticesByShape, _vertices.Length);

            bool FirstMaj = false;
            if (vertices == null || vertices.Length < numberOfVerticesToShow)
            {
                // Sized to the request, and created again when a later request needs more
                // vertices than it holds. Otherwise later calls reuse this array. The whole array
                // is submitted below, so a smaller later request also resends old vertices beyond
                // the new count.
                vertices = new VertexPCT[numberOfVerticesToShow];
                FirstMaj = true;
            }

            _meshComponent2.ClearParts();

            _meshComponent2.AllowImplicitBoundingBoxUpdate = true;
            _part = _meshComponent2.AddPart<VertexPCT>(PrimitiveType.TriangleList, numberOfVerticesToShow, 0, newMat);

            // Splits the count into three colour bands. For 6 shapes, the band limits are
            // ceil(1.98)=2 and ceil(3.96)=4, and MixVal is 1/2*0.8=0.4.
            float NumberOfShapes1 = GameMath.Ceil(0.33f * numberOfShapes);
            float NumberOfShapes2 = GameMath.Ceil(0.66f * numberOfShapes);
            float MixVal = 1.0f / NumberOfShapes1 * 0.8f;
            float PrevVal = 1.0f;
            // numberOfShapes / 2 is integer division before Ceil, so 7 gives 3. For 6 it gives 3,
            // the shape treated as the brightest.
            float first = GameMath.Ceil(numberOfShapes / 2);

            Color32 NewColor = startColor;
            float PrevI = -1;
            for (int index = 0; index < numberOfVerticesToShow; index++)
            {
                int currentVerticeShapeIndex = (startShapeId + index) % _vertices.Length;
                vertices[index].Position = _vertices[currentVerticeShapeIndex];
                // 1-based shape number of this vertex. Indices 0 to 5 give 1, and 6 to 11 give 2.
                float i = GameMath.Ceil((float)(index + 1) / (float)NumberOfVerticesByShape);

                // Colour and alpha are computed once per shape and reused for all of its vertices.
                if (i != PrevI)
                {
                    if (i < NumberOfShapes1)
                    {
                        // Trace for 6 shapes: shape 1 gets weight 0, which is startColor. Shape 2
                        // falls to the next band with weight 0, giving Color1. Shape 3 gets
                        // 1-(4-3)*0.4=0.6 between Color1 and Color2. Shape 4 is Color2. Shape 5
                        // gets 0.6 between Color2 and Color3. Shape 6 gets 1, giving Color3.
                        PrevVal = i == 1 ? 0 : i == NumberOfShapes1 ? 1.0f : 1 - (NumberOfShapes1 - i) * MixVal;
                        NewColor = Color32.Mix(startColor, Color1, GameMath.Min(1, PrevVal));
                    }
                    else if (i < NumberOfShapes2)
                    {
                        PrevVal = i == NumberOfShapes1 ? 0 : i == NumberOfShapes2 ? 1.0f : 1 - (NumberOfShapes2 - i) * MixVal;
                        NewColor = Color32.Mix(Color1, Color2, GameMath.Min(1, PrevVal));
                    }
                    else if (i <= numberOfShapes)
                    {
                        PrevVal = i == NumberOfShapes2 ? 0 : i == numberOfShapes ? 1.0f : 1 - (numberOfShapes - i) * MixVal;
                        NewColor = Color32.Mix(Color2, Color3, GameMath.Min(1, PrevVal));
                    }

                    // Alpha peaks at shape `first` and falls with distance from it, with a floor
                    // of 0.2. For 6 shapes and first 3: shape 3 gets 255, shape 2 gets 1-0.35=0.65
                    // or 165, shape 1 gets 0.3 or 76, and shape 6 gets -0.05, clamped to 0.2 or
                    // 51.
                    var tamValueToYellow = 1 - (GameMath.Abs(i - first) / (float)(first - 1.0f) * 0.7f);
                    NewColor.A = (byte)(255 * GameMath.Max(tamValueToYellow, 0.2f));
                    PrevI = i;
                }

                // On a reused buffer, each vertex moves only part of the way toward the new colour
                // (weight 0.2), so colours ease in over repeated calls. A fresh buffer takes the
                // colour directly.
                if (!FirstMaj)
                    vertices[index].Color = Color32.Mix(vertices[index].Color, NewColor, 0.2f);
                else
                    vertices[index].Color = NewColor;
                // Alpha is set after the blend so transparency takes the target value at once.
                vertices[index].Color.A = NewColor.A;
                vertices[index].Texture = _verticesTexCoord[currentVerticeShapeIndex];
            }

            _part.PrimitiveCount = numberOfVerticesToShow / 3;
            _part.SetVertices(vertices);

            _meshComponent2.UpdateBoundingBox();
        }
#region Ixtarex.Aspects.IFastAccess Members
/// <summary>
/// Level 0 tokens address this class's fields. Higher levels go to the base class with the level
/// reduced by one. An unknown level 0 token throws FastAccessException.
/// </summary>
void IFastAccess.SetFastValue(int token, int level, object value)
{
switch (level)
{
case 0:
switch (token)
{
case 1:
// Each cast must match the field type, or the assignment throws InvalidCastException.
_part = (MeshPart<Game.Components.Graphics._2D.VertexPCT>)value;
return;
case 2:
_meshComponent = (MeshComponent)value;
return;
case 3:
_meshComponent2 = (MeshComponent)value;
return;
case 4:
newMat = (Material)value;
return;
case 5:
glowMat = (Material)value;
return;
case 6:
_lastNumberOfShapesRequested = (int)value;
return;
case 7:
newPath = (GameObject)value;
return;
case 8:
TexturePath = (string)value;
return;
case 9:
TexturePathGlow = (string)value;
return;
case 10:
StartShapeId = (int)value;
return;
case 11:
NumberOfShapes = (int)value;
return;
case 12:
ShowVerticeNumber = (bool)value;
return;
case 13:
NumberOfVerticesByShape = (int)value;
return;
case 14:
RenderingLayer = (int)value;
return;
default:
throw new FastAccessException(token);
}
default:
base.SetFastValueAtLevel(token, level - 1, value);
break;
}
}

/// <summary>
/// Getter counterpart of SetFastValue, using the same token numbers and the same level forwarding.
/// </summary>
object IFastAccess.GetFastValue(int token, int level)
{
switch (level)
{
case 0:
switch (token)
{
case 1:
return _part;
case 2:
return _meshComponent;
case 3:
return _meshComponent2;
case 4:
return newMat;
case 5:
return glowMat;
case 6:
return _lastNumberOfShapesRequested;
case 7:
return newPath;
case 8:
return TexturePath;
case 9:
return TexturePathGlow;
case 10:
return StartShapeId;
case 11:
return NumberOfShapes;
case 12:
return ShowVerticeNumber;
case 13:
return NumberOfVerticesByShape;
case 14:
return RenderingLayer;
default:
throw new FastAccessException(token);
}
default:
return base.GetFastValueAtLevel(token, level - 1);
}
}
#endregion

/// <summary>
/// Synchronized, so the lazily built map is created under a lock even when tokens are first
/// requested from several threads.
/// </summary>
[MethodImpl(MethodImplOptions.Synchronized)]
protected static new int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
{
// Keys pair the assembly-qualified class name with a member name. The values 1 to 14 must match
// the cases in SetFastValue and GetFastValue.
if (__FastAccessMap == null)
__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(14)
{{new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.PathIndicator","_part"), 1}
, {new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.PathIndicator","_meshComponent"), 2}
, {new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.PathIndicator","_meshComponent2"), 3}
, {new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.PathIndicator","newMat"), 4}
, {new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.PathIndicator","glowMat"), 5}
, {new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.PathIndicator","_lastNumberOfShapesRequested"), 6}
, {new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.PathIndicator","newPath"), 7}
, {new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.PathIndicator","TexturePath"), 8}
, {new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.PathIndicator","TexturePathGlow"), 9}
, {new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.PathIndicator","StartShapeId"), 10}
, {new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.PathIndicator","NumberOfShapes"), 11}
, {new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.PathIndicator","ShowVerticeNumber"), 12}
, {new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.PathIndicator","NumberOfVerticesByShape"), 13}
, {new FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.racing.PathIndicator","RenderingLayer"), 14}
};

int token;
// A found token carries its level in the top byte. Token 11 at level 1 becomes 11 | 1<<24 =
// 16777227. A name not found here is looked up on Component one level higher.
if (__FastAccessMap.TryGetValue(fastTokenKey, out token))
token |= level << 24;
else
token = Component.GetFastTokenAtLevel(fastTokenKey, level + 1);
return token;
}

/// <summary>
/// Created on first use in GetFastAccessToken and shared by all instances.
/// </summary>
private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;
}
}
