/*
 * Builds a new open Bezier spline that leaves an existing spline at one point, swings out through
 * a target position and returns to the original spline further along. buildDeviationSpline finds
 * the entry and exit points and the geometry, and places marker objects under a shared
 * "tempsDbgGo" root. It then adds points by cloning the creator's model point through
 * AddPointInSpline. The exp/log helpers lay those points out as S-shaped runs, and the spline is
 * refreshed and constructed only after every point exists.
 */
using BezierSolution;
using Ixtarex.Engine;
using Game.Utils.Extensions;

namespace Game.Components.Util.BezierSolutionPhantom
{
	public static class SplineUtils
	{
		/// <summary>
		/// creates spline
		/// </summary>
		public static BezierSpline buildDeviationSpline(ref SplineCreatorComponent originalSpline, Vector3 positionToGo, float rangeBetweenInAndOut, out float inPosNormalized, out float outPosNormalized, GameObject parent = null, float posInPercentOfNearestPos = -1, float distBetweenPoints = 0.1f)
		{
			// The marker root is looked up by name and created only once, so repeated calls share
			// it.
			var sceneRoot = GameApplication.Instance.World.Root.FindObject("tempsDbgGo");

			if(sceneRoot == null)
			{
				sceneRoot = GameApplication.Instance.World.Root.AddGameObject(null, "tempsDbgGo");
			}

			var phyDebugRoot = sceneRoot;

			// Converts the world distance into a normalized offset along the spline: a range of 2
			// on a 20-long spline gives 0.1, so a nearest point at 0.5 yields in 0.4 and out 0.6.
			var dist = rangeBetweenInAndOut / originalSpline.Spline.Length;
			float nereasPoint = 0;
			// A value of -1 means no hint, so the whole spline is searched; otherwise the search
			// is limited to the hint plus or minus dist.
			var closestPoint = posInPercentOfNearestPos == -1 ?
						  originalSpline.Spline.FindNearestPointTo(positionToGo, out nereasPoint, 100) :
						  originalSpline.Spline.FindNearestPointTo(positionToGo, out nereasPoint, posInPercentOfNearestPos - dist, posInPercentOfNearestPos + dist, 100);

			inPosNormalized = nereasPoint - dist;
			outPosNormalized = nereasPoint + dist;

			var inPos = originalSpline.Spline.GetPoint(inPosNormalized);
			var outPos = originalSpline.Spline.GetPoint(outPosNormalized);

			var positionToGoGo = phyDebugRoot.AddGameObject(position: positionToGo, name: $"positionToGoGo-{nereasPoint}");

			var inPosGo = phyDebugRoot.AddGameObject(position: inPos, name: $"inPosGo-{nereasPoint}");

			var outPosGo = phyDebugRoot.AddGameObject(position: outPos, name: $"outPosGo-{nereasPoint}");
			var closestPointGo = phyDebugRoot.AddGameObject(position: closestPoint, name: $"DbgclosestPointGo-{nereasPoint}");

			var xAxis = positionToGo - inPos;
			var zAxis = outPos - inPos;

			var lengthZ = xAxis.Length;

			var angle = zAxis.GetNormalized().AngleBetween(xAxis.GetNormalized());

			var numberOfPoints = GameMath.FloorInt(lengthZ / distBetweenPoints);

			var SplineGo = parent == null ? GameApplication.Instance.World.Root.AddGameObject(name: "splineGo") : parent.AddGameObject(name: "splineGo");
			var spline = SplineGo.AddComponent<BezierSpline>();
			spline.Loop = false;

			var linePoint = originalSpline.ModelPointGo.Clone();
			linePoint.Parent = SplineGo;
			var point1 = linePoint.GetComponent<BezierPoint>();
			point1.Position = inPos;
			point1.Revalidate();


			// middlePoint lies half of |xAxis| from the target in the chord direction, and
			// middlePointToNorm lies halfway back, a quarter of |xAxis| from the target.
			var middlePoint = positionToGo + zAxis.GetNormalized() * (lengthZ * 0.5f);

			var middlePointToNorm = positionToGo + (middlePoint - positionToGo).GetNormalized() * ((middlePoint - positionToGo).Length / 2f);
			var up = closestPoint - inPos;
			// Projects the target onto the chord from inPos to outPos; target minus projP is the
			// sideways offset of the bulge.
			var projP = xAxis.Dot(zAxis) / zAxis.LengthSq * zAxis + inPos;

			var projPointGo = phyDebugRoot.AddGameObject(position: projP, name: $"DbgprojPoint-{nereasPoint}");


			var xAxis2 = projP - inPos;

			// The first run goes from inPos along the chord to projP while rising sideways to the
			// target, ending at the target's XZ position at inPos height.
			AddPointsToSplineExpAndLog(ref SplineGo, ref originalSpline, xAxis2, positionToGo - projP, inPos);

			// posExp and posExp2 sit at a quarter and three quarters of the way from the target to
			// middlePointToNorm, pushed outward by a twentieth of the sideways offset.
			var posExp = positionToGo + (middlePointToNorm - positionToGo).GetNormalized() * ((middlePointToNorm - positionToGo).Length / 4f) + (positionToGo - projP).GetNormalized() * (positionToGo - projP).Length / 20f;

			AddPointInSpline(ref SplineGo, ref originalSpline, ref posExp);

			var posExp2 = positionToGo + (middlePointToNorm - positionToGo).GetNormalized() * ((middlePointToNorm - positionToGo).Length / 4f) * 3 + (positionToGo - projP).GetNormalized() * (positionToGo - projP).Length / 20f;

			AddPointInSpline(ref SplineGo, ref originalSpline, ref posExp2);

			var middlePointGo = phyDebugRoot.AddGameObject(position: middlePointToNorm, name: $"middlePointGo-{nereasPoint}");

			var xAxis3 = middlePointToNorm - projP;
			var zAxis3 = outPos - projP;
			// Projects outPos onto the line from projP through middlePointToNorm, splitting the
			// return into a sideways part (upZ) and a part toward outPos (xAxis4).
			var projP2 = zAxis3.Dot(xAxis3) / xAxis3.LengthSq * xAxis3 + projP;
			var upZ = projP2 - middlePointToNorm;
			var xAxis4 = outPos - projP2;

			var projPointGo2 = phyDebugRoot.AddGameObject(position: projP2, name: $"DbgprojPoint2-{nereasPoint}");

			// The return run starts at middlePointToNorm, and its two halves together add upZ plus
			// xAxis4, which brings it to outPos in XZ.
			AddPointsToSplinedLogAndExp(ref SplineGo, ref originalSpline, upZ, xAxis4, middlePointToNorm);


			// Runs only after all 25 points are added: the entry point, 6 + 5 outbound, 2 extra,
			// and 5 + 6 returning.
			spline.Refresh();
			spline.AutoConstructSpline2();

			return spline;
		}

		private static void AddPointsToSplineExpAndLog(ref GameObject SplineGo, ref SplineCreatorComponent splineCreator, Vector3 xAxis, Vector3 zAxis, Vector3 startPos)
		{


			// Each half-run covers half of each axis, so the two runs together span the full xAxis
			// and zAxis.
			var lengthX = xAxis.Length / 2f;
			var lengthZ = zAxis.Length / 2f;

			var startPosExp = startPos;

			var numberOfPoints = 6;

			var nextExpPoint = AddExpListPoint(ref SplineGo, ref splineCreator, xAxis.GetNormalized(), zAxis.GetNormalized(), startPos, lengthX, lengthZ, startPosExp.Y, numberOfPoints);
			AddLogListPoint(ref SplineGo, ref splineCreator, xAxis.GetNormalized(), zAxis.GetNormalized(), nextExpPoint, lengthX, lengthZ, startPosExp.Y, numberOfPoints);
		}

		private static void AddPointsToSplinedLogAndExp(ref GameObject SplineGo, ref SplineCreatorComponent splineCreator, Vector3 xAxis, Vector3 zAxis, Vector3 startPos)
		{

			var lengthX = xAxis.Length / 2f;
			var lengthZ = zAxis.Length / 2f;

			var startPosExp = startPos;

			var numberOfPoints = 6;
			var nextLogPoint = AddLogListPoint(ref SplineGo, ref splineCreator, xAxis.GetNormalized(), zAxis.GetNormalized(), startPos, lengthX, lengthZ, startPosExp.Y, numberOfPoints);
			AddExpListPoint(ref SplineGo, ref splineCreator, xAxis.GetNormalized(), zAxis.GetNormalized(), nextLogPoint, lengthX, lengthZ, startPosExp.Y, numberOfPoints);
		}

		private static Vector3 AddExpListPoint(ref GameObject SplineGo, ref SplineCreatorComponent splineCreator, Vector3 xAxisDir, Vector3 zAxisDir, Vector3 startPos, float lengthX, float lengthZ, float lengthY, int numberOfPoints = 6)
		{
			var logarithmBase = 2f;
			// With 6 points this is 2^5 = 32, so the sideways fraction grows from 1/32 up to 1.
			var maxValue = GameMath.Pow(logarithmBase, numberOfPoints - 1);

			var lastPoint = Vector3.NaN;
			for(int i = 0; i < numberOfPoints; i++)
			{

				// The along-axis fraction grows linearly: with 6 points it runs 1/6, 2/6, and so
				// on up to 1.
				var dist = (float)(i + 1) / numberOfPoints;

				var quotient = lengthY;
				var calcHeightToRaise = GameMath.Pow(logarithmBase, i);

				var lengthExpo = lengthZ * (calcHeightToRaise / maxValue) * zAxisDir;
				var normLength = lengthX * dist * xAxisDir;

				// A NaN component is replaced by zero so that it does not make the whole point
				// NaN; Y is cleared so every point keeps startPos height.
				var addVec = (!normLength.IsNaN ? normLength : Vector3.Zero) + (!lengthExpo.IsNaN ? lengthExpo : Vector3.Zero);
				addVec.Y = 0;

				var nextPoint = startPos + addVec;
				AddPointInSpline(ref SplineGo, ref splineCreator, ref nextPoint);
				lastPoint = nextPoint;

			}

			// Returns the last placed point so the following run can start from it; it stays NaN
			// only when numberOfPoints is below 1.
			return lastPoint;
		}

		private static Vector3 AddLogListPoint(ref GameObject SplineGo, ref SplineCreatorComponent splineCreator, Vector3 xAxisDir, Vector3 zAxisDir, Vector3 startPos, float lengthX, float lengthZ, float lengthY, int numberOfPoints = 6)
		{
			var logarithmBase = 2f;

			// With 6 points this is log2(6), so the sideways fraction for i = 1..5 is
			// log2(i+1)/log2(6) and reaches 1 at i = 5.
			var maxValueLog = GameMath.Log(numberOfPoints, logarithmBase);

			var lastPoint = Vector3.NaN;
			// The loop starts at 1, so it places numberOfPoints - 1 points and does not repeat the
			// point it starts from.
			for(int i = 1; i < numberOfPoints; i++)
			{
				var dist = (float)(i) / (numberOfPoints - 1);
				var calcHeightToRaiseLog = GameMath.Log(i + 1f, logarithmBase);

				var lengthLog = lengthZ * (calcHeightToRaiseLog / maxValueLog) * zAxisDir;
				var normLength = lengthX * dist * xAxisDir;
				var quotient = lengthY;


				Vector3 addVec = (!normLength.IsNaN ? normLength : Vector3.Zero) + (!lengthLog.IsNaN ? lengthLog : Vector3.Zero);
				addVec.Y = 0;

				var nextPoint = startPos + addVec;

				AddPointInSpline(ref SplineGo, ref splineCreator, ref nextPoint);
				lastPoint = nextPoint;
			}

			return lastPoint;
		}

		private static void AddPointInSpline(ref GameObject SplineGo, ref SplineCreatorComponent splineCreator, ref Vector3 position)
		{
			// Each point is a clone of the creator's model point, reparented under the new spline
			// object and then positioned.
			var linePoint = splineCreator.ModelPointGo.Clone();
			linePoint.Parent = SplineGo;
			var point = linePoint.GetComponent<BezierPoint>();
			point.Position = position;
			point.Revalidate();
		}

	}
}
