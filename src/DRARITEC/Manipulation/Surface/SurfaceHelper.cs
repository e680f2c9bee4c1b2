/*
 * Sweep helpers for drop placement. MultiSweep and MultiSweepAll sweep a rigidbody with its layer
 * made to hit water and skip SpaceChecker while the sweep runs. MultiSweepAll keeps only the
 * nearest hit per collider and per SurfaceId-and-layer pair. AboveGroundTest uses it to decide
 * whether the line from the camera through a point reaches a usable surface.
 */
using System.Collections.Generic;
using System.Linq;
using DRARITEC.Manipulation.Controllers;
using QuabeVia;
using UnityDI;
using UnityEngine;

namespace DRARITEC.Manipulation.Surface
{
    class SurfaceHelper
    {
        public enum AboveGroundTestResult
        {
            Found,
            NotFound,
            Wall
        }

        public static AboveGroundTestResult AboveGroundTest(
            MovableObject movableObject,
            Rigidbody rb,
            Vector3 cameraPos,
            Vector3 camDirection,
            SurfaceId idealSurfaceId,
            out SurfaceInfo surfaceInfo)
        {
            surfaceInfo = null;
            // The direction is taken before the object is moved to the camera, where it is left on
            // return.
            var direction = (movableObject.transform.position - cameraPos).normalized;

            movableObject.transform.position = cameraPos;
            // ToList runs the lazy sweep now, before the loop.
            var hits = MultiSweepAll(rb, direction).ToList();

            Debug.DrawRay(cameraPos, direction * 30, Color.magenta, 10f);

            int found = -1;

            int surfaceCount = 0;

            var inWater = false;
            RaycastHit waterHit = default;
            var ignoreWater = false;
            float ignoreDistance = 0f;
            for (var index = 0; index < hits.Count; index++)
            {
                var hit = hits[index];
                // Hits are nearest first, so a wall in front of any accepted surface ends the test
                // with Wall.
                if (hit.collider.tag == "Wall")
                {
                    return AboveGroundTestResult.Wall;
                }

                var movables = hits[index].collider.gameObject.GetComponentsInParent<MovableObject>();
                // A hit on an object that is already in water blocks this point.
                if (movables.Any(mo => mo.InWater))
                {
                    return AboveGroundTestResult.NotFound;
                }

                // Only the first water hit is kept; it sets InWater and WaterHitPoint.
                if (!ignoreWater && hits[index].collider.gameObject.layer == Layers.Water.LayerIndex)
                {
                    inWater = true;
                    waterHit = hits[index];
                    ignoreWater = true;
                }

                var surface = hits[index].collider.GetComponentInParent<SurfaceId>();
                // Hits within ignoreDistance lie inside the height of an earlier solid hit and are
                // not counted, so surfaceCount counts separate surfaces.
                if (surface != null && hits[index].distance > ignoreDistance)
                {
                    surfaceCount++;
                    if (movableObject.CanBePlacedAt(surface.tag, hits[index].collider.gameObject.layer))
                    {
                        // Accepts the target surface, or a Floor when it is the first counted
                        // surface along the line.
                        if (surface == idealSurfaceId ||
                            (surface.tag == "Floor" && surfaceCount == 1))
                        {
                            found = index;
                            break;
                        }
                    }
                }

                if (hits[index].collider.gameObject.layer != Layers.Water.LayerIndex)
                {
                    // Pushes the cutoff past this collider's height plus 0.2. For example, a hit
                    // at 2 with bounds height 0.5 gives 2.7, so a surface hit at 2.5 is skipped.
                    // Water hits never move the cutoff.
                    ignoreDistance = Mathf.Max(ignoreDistance,
                        hits[index].distance + hits[index].collider.bounds.size.y + 0.2f);
                }
            }

            if (found != -1)
            {
                var hit = hits[found];

                Debug.DrawLine(
                    movableObject.transform.position + Vector3.back,
                    movableObject.transform.position + Vector3.forward, Color.yellow, 10f);
                Debug.DrawLine(
                    movableObject.transform.position + Vector3.left,
                    movableObject.transform.position + Vector3.right, Color.yellow, 10f);

                // LandingPos sits 0.1 above the hit. With no water hit, waterHit is default with
                // distance 0, so WaterHitPoint is the camera position, where the object now
                // stands.
                surfaceInfo = new SurfaceInfo()
                {
                    LandingPos = hit.point + new Vector3(0, 0.1f),
                    Layer = hit.collider.gameObject.layer,
                    Tag = hit.collider.tag,
                    InWater = inWater,
                    WaterHitPoint = movableObject.transform.position + Vector3.down * waterHit.distance,
                };

                Debug.DrawLine(hit.point + Vector3.back, hit.point + Vector3.forward, Color.black, 10f);
                Debug.DrawLine(hit.point + Vector3.left, hit.point + Vector3.right, Color.black, 10f);
                return AboveGroundTestResult.Found;
            }

            Debug.DrawLine(
                movableObject.transform.position + Vector3.down * 10,
                movableObject.transform.position, Color.black, 10f);

            return AboveGroundTestResult.NotFound;
        }

        public static bool MultiSweep(Rigidbody rb, Vector3 direction, out RaycastHit hit)
        {
            // These two calls make the body's layer skip SpaceChecker and hit Water during the
            // sweep. The calls after the sweep set the opposite, water ignored and SpaceChecker
            // hit, whatever the settings were before.
            Physics.IgnoreLayerCollision(rb.gameObject.layer, Layers.SpaceChecker.LayerIndex);
            Physics.IgnoreLayerCollision(rb.gameObject.layer, Layers.Water.LayerIndex, false);

            var result = rb.SweepTest(direction, out hit);

            Physics.IgnoreLayerCollision(rb.gameObject.layer, Layers.Water.LayerIndex);
            Physics.IgnoreLayerCollision(rb.gameObject.layer, Layers.SpaceChecker.LayerIndex, false);

            return result;
        }

        private struct SurfaceTag
        {
            public SurfaceId id;
            public int layer;
        }

        /// <summary>
        /// Shared by all calls and cleared at the start of each MultiSweepAll run, so two of its
        /// enumerations must not be in progress at once.
        /// </summary>
        private static HashSet<Collider> unique = new HashSet<Collider>();

        private static HashSet<SurfaceTag> uniqueSurfaces = new HashSet<SurfaceTag>();

        /// <summary>
        /// Hits without a SurfaceId always pass; otherwise only the first hit per SurfaceId and
        /// layer pair passes.
        /// </summary>
        private static bool CheckSurface(SurfaceId surfaceId, int layer)
        {
            if (surfaceId == null)
            {
                return true;
            }

            var surface = new SurfaceTag()
            {
                id = surfaceId,
                layer = layer
            };

            if (uniqueSurfaces.Contains(surface))
            {
                return false;
            }

            uniqueSurfaces.Add(surface);
            return true;
        }

        /// <summary>
        /// As an iterator, the layer changes, the sweep and the clearing run only when enumeration
        /// begins. Hits are sorted by distance, so the hit kept for each collider and surface is
        /// the nearest one.
        /// </summary>
        public static IEnumerable<RaycastHit> MultiSweepAll(Rigidbody rb, Vector3 direction)
        {
            Physics.IgnoreLayerCollision(rb.gameObject.layer, Layers.SpaceChecker.LayerIndex);
            Physics.IgnoreLayerCollision(rb.gameObject.layer, Layers.Water.LayerIndex, false);

            var hits = rb.SweepTestAll(direction);

            Physics.IgnoreLayerCollision(rb.gameObject.layer, Layers.Water.LayerIndex);
            Physics.IgnoreLayerCollision(rb.gameObject.layer, Layers.SpaceChecker.LayerIndex, false);

            unique.Clear();
            uniqueSurfaces.Clear();

            foreach (var hit in hits.OrderBy(h => h.distance))
            {
                var process = false;
                var coll = hit.collider;
                if (!unique.Contains(coll))
                {
                    unique.Add(coll);
                    process = true;
                }

                var surfaceId = coll.GetComponentInParent<SurfaceId>();
                if (process && CheckSurface(surfaceId,coll.gameObject.layer))
                {
                    yield return hit;
                }
            }
        }
    }
}
