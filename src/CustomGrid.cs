/*
 * Draws a debug wireframe of a subdivided cube projected onto a sphere, centred on this object.
 * Start builds the six faces of a unit cube once. Every Update then recursively splits each face
 * into quarters and draws the smallest quads with Debug.DrawLine, which lasts one frame. The grid
 * is therefore redrawn continuously and follows the object's position and x scale but not its
 * rotation.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ixmezo
{
    /// <summary>
    /// This class create a spherical grid with debug help
    /// </summary>
    public class CustomGrid : MonoBehaviour
    {
        // Script to create the skeleton of the planet

        // criates a list of 6 faces for the sphere
        private readonly List<Face> _faces = new List<Face>();

        private void Start()
        {
            // Faces are built once; Update reads them every frame but never changes them.
            GenerateCubeFaces();
        }

        
        // In case of non spherical test
        private static Vector3 ImproveMapping(Vector3 inputVertex)
        {
            // Each axis is scaled by a factor built from the other two; the caller normalises the
            // result, so only its direction is used. Example: corner (0.5, 0.5, 0.5) becomes about
            // (0.439, 0.439, 0.439), while face centre (0, 0, -0.5) is unchanged.
            Vector3 outputVertex = new Vector3();
 
            outputVertex.x = inputVertex.x * Mathf.Sqrt(1f - (inputVertex.y * inputVertex.y) / 2f - (inputVertex.z * inputVertex.z) / 2f +
                                  (inputVertex.y * inputVertex.y * inputVertex.z * inputVertex.z) / 3f);
            outputVertex.y = inputVertex.y * Mathf.Sqrt(1f - (inputVertex.x * inputVertex.x) / 2f - (inputVertex.z * inputVertex.z) / 2f +
                                  (inputVertex.x * inputVertex.x * inputVertex.z * inputVertex.z) / 3f);
            outputVertex.z = inputVertex.z * Mathf.Sqrt(1f - (inputVertex.x * inputVertex.x) / 2f - (inputVertex.y * inputVertex.y) / 2f +
                                  (inputVertex.x * inputVertex.x * inputVertex.y * inputVertex.y) / 3f);
            return outputVertex;

        }

        private static void DrawFace(Face face, Vector3 position, float sphereRadius, Color color)
        {
            Vector3 a = ImproveMapping(face._vertex[0]);
            a.Normalize();
            // Unit length halved then multiplied by sphereRadius puts each corner at sphereRadius
            // / 2 from the centre; a scale of 2 gives radius 1.
            a = a / 2f * sphereRadius;
            Vector3 b = ImproveMapping(face._vertex[1]);
            b.Normalize();
            b = b / 2f * sphereRadius;
            Vector3 c = ImproveMapping(face._vertex[2]);
            c.Normalize();
            c = c  / 2f * sphereRadius;
            Vector3 d = ImproveMapping(face._vertex[3]);
            d.Normalize();
            d = d  / 2f * sphereRadius;
            // Points are offset by position only, so the grid ignores the object's rotation.
            Debug.DrawLine(position + a, position + b, color);
            Debug.DrawLine(position + b, position + c, color);
            Debug.DrawLine(position + c, position + d, color);
            Debug.DrawLine(position + d, position + a, color);
        }

        private void Update()
        {
            
            // static points
            Transform cTransform = transform;
            Vector3 position = cTransform.position;
            // Only the x scale is read, as one uniform size.
            float globalScale = cTransform.localScale.x;
            for (int i = 0; i < _faces.Count; i++)
            {
                // A split level of 4 recurses through levels 4 to 0, each quartering the quad: 4^5
                // = 1024 quads per cube face, 6144 quads and 24576 lines per frame, with each cube
                // edge cut into 32 segments.
                SplitFace(_faces[i], position, globalScale, 4);
            }
        }

        private static void SplitFace(Face face, Vector3 position, float sphereRadius, int splitLevel)
        {
            // Midpoint of the 0-2 diagonal, which is the centre because every face and sub-face is
            // a square.
            Vector3 center = (face._vertex[2] + face._vertex[0]) / 2f;
            // The four quarters keep the parent's vertex order (corner, edge midpoint, centre,
            // edge midpoint, rotated per quarter), so every sub-face can be split the same way.
            List<Face> faces = new List<Face>
            {
                new Face { _vertex = new List<Vector3>
                {
                    face._vertex[0],
                    (face._vertex[0] + face._vertex[1]) / 2f,
                    center,
                    (face._vertex[3] + face._vertex[0]) / 2f
                }},
                new Face { _vertex = new List<Vector3>
                {
                    (face._vertex[0] + face._vertex[1]) / 2f,
                    face._vertex[1],
                    (face._vertex[1] + face._vertex[2]) / 2f,
                    center
                }},
                new Face { _vertex = new List<Vector3>
                {
                    center,
                    (face._vertex[1] + face._vertex[2]) / 2f,
                    face._vertex[2],
                    (face._vertex[2] + face._vertex[3]) / 2f
                }},
                new Face { _vertex = new List<Vector3>
                {
                    (face._vertex[0] + face._vertex[3]) / 2f,
                    center,
                    (face._vertex[2] + face._vertex[3]) / 2f,
                    face._vertex[3]
                }}
            };
            foreach (Face tempFace in faces)
            {
                // Recursion stops at level 0, where the quarters are drawn instead of split again.
                if (splitLevel > 0)
                {
                    SplitFace(tempFace, position, sphereRadius, splitLevel - 1);
                }
                else
                {
                    DrawFace(tempFace, position, sphereRadius, Color.yellow);
                }
            }
        }

        /// <summary>
        /// Each face lists corners of the cube of side 1 centred on the origin in edge order, so
        /// vertex 0 and vertex 2 are diagonal; the faces are z = -0.5, x = 0.5, z = 0.5, x = -0.5,
        /// y = -0.5 and y = 0.5.
        /// </summary>
        private void GenerateCubeFaces()
        {
            _faces.Add(new Face { _vertex = new List<Vector3>
            {
                new Vector3(-1f / 2f, -1f / 2f, -1f / 2f),
                new Vector3(-1f / 2f, 1f / 2f, -1f / 2f),
                new Vector3(1f / 2f, 1f / 2f, -1f / 2f),
                new Vector3(1f / 2f, -1f / 2f, -1f / 2f)
            }});
            _faces.Add(new Face { _vertex = new List<Vector3>
            {
                new Vector3(1f / 2f, -1f / 2f, -1f / 2f),
                new Vector3(1f / 2f, 1f / 2f, -1f / 2f),
                new Vector3(1f / 2f, 1f / 2f, 1f / 2f),
                new Vector3(1f / 2f, -1f / 2f, 1f / 2f)
            }});
            _faces.Add(new Face { _vertex = new List<Vector3>
            {
                new Vector3(1f / 2f, -1f / 2f, 1f / 2f),
                new Vector3(1f / 2f, 1f / 2f, 1f / 2f),
                new Vector3(-1f / 2f, 1f / 2f, 1f / 2f),
                new Vector3(-1f / 2f, -1f / 2f, 1f / 2f)
            }});
            _faces.Add(new Face { _vertex = new List<Vector3>
            {
                new Vector3(-1f / 2f, -1f / 2f, 1f / 2f),
                new Vector3(-1f / 2f, 1f / 2f, 1f / 2f),
                new Vector3(-1f / 2f, 1f / 2f, -1f / 2f),
                new Vector3(-1f / 2f, -1f / 2f, -1f / 2f)
            }});
            _faces.Add(new Face { _vertex = new List<Vector3>
            {
                new Vector3(1f / 2f, -1f / 2f, -1f / 2f),
                new Vector3(-1f / 2f, -1f / 2f, -1f / 2f),
                new Vector3(-1f / 2f, -1f / 2f, 1f / 2f),
                new Vector3(1f / 2f, -1f / 2f, 1f / 2f)
            }});
            _faces.Add(new Face { _vertex = new List<Vector3>
            {
                new Vector3(-1f / 2f, 1f / 2f, 1f / 2f),
                new Vector3(1f / 2f, 1f / 2f, 1f / 2f),
                new Vector3(1f / 2f, 1f / 2f, -1f / 2f),
                new Vector3(-1f / 2f, 1f / 2f, -1f / 2f)
            }});
        }
    }
}
