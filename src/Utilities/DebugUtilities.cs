/*
 * Static helpers that outline an axis-aligned square or cube with Unity's Debug.DrawLine, whose
 * three-argument form draws for a single frame, so callers must repeat the call each frame to keep
 * the shape visible. Both take a center and a half size, so the full side length is twice the
 * value passed.
 */
using UnityEngine;

namespace Ixmezo.Utilities {

	public static class DebugUtilities {

		/// <summary>
		/// Draws the square flat in the XZ plane at the center's height; with center (0,0,0) and
		/// half size 1, the corners are (1,0,1), (-1,0,1), (-1,0,-1) and (1,0,-1), joined in that
		/// order and back to the first.
		/// </summary>
		public static void DrawSquare(Vector3 position, float squareHalfSize, Color color) {
			Debug.DrawLine(position + new Vector3(squareHalfSize, 0, squareHalfSize), position + new Vector3(-squareHalfSize, 0, squareHalfSize), color);
			Debug.DrawLine(position + new Vector3(-squareHalfSize, 0, squareHalfSize), position + new Vector3(-squareHalfSize, 0, -squareHalfSize), color);
			Debug.DrawLine(position + new Vector3(-squareHalfSize, 0, -squareHalfSize), position + new Vector3(squareHalfSize, 0, -squareHalfSize), color);
			Debug.DrawLine(position + new Vector3(squareHalfSize, 0, -squareHalfSize), position + new Vector3(squareHalfSize, 0, squareHalfSize), color);
		}

		/// <summary>
		/// Draws all twelve edges of a cube that ignores rotation: the top face, the bottom face,
		/// then the four vertical edges linking them.
		/// </summary>
		public static void DrawCube(Vector3 position, float cubeHalfSize, Color color) {
			// Top face at center y plus half size, walked in the same corner order as DrawSquare.
			Debug.DrawLine(position + new Vector3(cubeHalfSize, cubeHalfSize, cubeHalfSize), position + new Vector3(-cubeHalfSize, cubeHalfSize, cubeHalfSize), color);
			Debug.DrawLine(position + new Vector3(-cubeHalfSize, cubeHalfSize, cubeHalfSize), position + new Vector3(-cubeHalfSize, cubeHalfSize, -cubeHalfSize), color);
			Debug.DrawLine(position + new Vector3(-cubeHalfSize, cubeHalfSize, -cubeHalfSize), position + new Vector3(cubeHalfSize, cubeHalfSize, -cubeHalfSize), color);
			Debug.DrawLine(position + new Vector3(cubeHalfSize, cubeHalfSize, -cubeHalfSize), position + new Vector3(cubeHalfSize, cubeHalfSize, cubeHalfSize), color);

			// Bottom face, the same loop at center y minus half size.
			Debug.DrawLine(position + new Vector3(cubeHalfSize, -cubeHalfSize, cubeHalfSize), position + new Vector3(-cubeHalfSize, -cubeHalfSize, cubeHalfSize), color);
			Debug.DrawLine(position + new Vector3(-cubeHalfSize, -cubeHalfSize, cubeHalfSize), position + new Vector3(-cubeHalfSize, -cubeHalfSize, -cubeHalfSize), color);
			Debug.DrawLine(position + new Vector3(-cubeHalfSize, -cubeHalfSize, -cubeHalfSize), position + new Vector3(cubeHalfSize, -cubeHalfSize, -cubeHalfSize), color);
			Debug.DrawLine(position + new Vector3(cubeHalfSize, -cubeHalfSize, -cubeHalfSize), position + new Vector3(cubeHalfSize, -cubeHalfSize, cubeHalfSize), color);

			// Vertical edges join each top corner to the bottom corner directly beneath it.
			Debug.DrawLine(position + new Vector3(cubeHalfSize, cubeHalfSize, cubeHalfSize), position + new Vector3(cubeHalfSize, -cubeHalfSize, cubeHalfSize), color);
			Debug.DrawLine(position + new Vector3(-cubeHalfSize, cubeHalfSize, cubeHalfSize), position + new Vector3(-cubeHalfSize, -cubeHalfSize, cubeHalfSize), color);
			Debug.DrawLine(position + new Vector3(-cubeHalfSize, cubeHalfSize, -cubeHalfSize), position + new Vector3(-cubeHalfSize, -cubeHalfSize, -cubeHalfSize), color);
			Debug.DrawLine(position + new Vector3(cubeHalfSize, cubeHalfSize, -cubeHalfSize), position + new Vector3(cubeHalfSize, -cubeHalfSize, -cubeHalfSize), color);
		}
	}
}
