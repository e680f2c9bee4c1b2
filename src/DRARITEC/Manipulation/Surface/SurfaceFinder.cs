/*
 * Works out where a dragged object lands when dropped at a screen point. FindSurfaceToDrop sweeps
 * the object's rigidbody from the camera along the screen ray to a permitted SurfaceId.
 * FindPermittedSurface then walks candidate points and has SurfaceHelper.AboveGroundTest confirm
 * each one from the camera. The object's own transform serves as the sweep probe, so
 * FindSurfaceToDrop puts it back to its saved position on every exit.
 */
using System.Collections.Generic;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.Unity.Extensions;
using QuabeVia;
using UnityDI;
using UnityEngine;

namespace DRARITEC.Manipulation.Surface
{
    class SurfaceFinder : ISurfaceFinder
    {
        /// <summary>
        /// Length in world units of each probe step; along a diagonal direction one step is about
        /// 0.141.
        /// </summary>
        const float Step = 0.1f;

        #region Dependencies

        [Dependency]
        public Camera Camera { private get; set; }

        [Dependency]
        public ConfigManipulation Config { private get; set; }

        #endregion

        public SurfaceId FindSurfaceToDrop(MovableObject movableObject,
            Vector2 screenPos,
            out SurfaceInfo surfaceInfo)
        {
            var rb = movableObject.GetComponent<Rigidbody>();
            Vector3 direction;

            var ray = Camera.ScreenPointToRay(screenPos);

            direction = ray.direction;
            var pos = movableObject.transform.position;

            // Moves the probe to the camera so the sweep starts there and hit.distance is measured
            // from the camera.
            movableObject.transform.position = Camera.transform.position;

            if (SurfaceHelper.MultiSweep(rb, direction, out var hit))
            {
                Debug.DrawLine(Camera.transform.position, hit.point, Color.green, 10f);

                var surface = hit.collider.GetComponentInParent<SurfaceId>();

                // A surface the object may not be placed on counts as no surface, which sends the
                // search on past the first contact below.
                if (surface != null && !movableObject.CanBePlacedAt(surface.tag, hit.collider.gameObject.layer))
                {
                    surface = null;
                }

                // The probe is still at the camera, so this is the first contact point along the
                // ray.
                var idealPos = movableObject.transform.position + direction * hit.distance;

                if (surface == null)
                {
                    /*лезем в сторону стены, ищем ближайщую поверхность*/
                    movableObject.transform.position = idealPos;

                    // Sweeps on from the contact point. Hits come nearest first and the first
                    // permitted SurfaceId wins, while idealPos stays at the first contact.
                    var hits = SurfaceHelper.MultiSweepAll(rb, direction);
                    foreach (var h in hits)
                    {
                        surface = h.collider.GetComponentInParent<SurfaceId>();

                        if (surface != null &&
                            !movableObject.CanBePlacedAt(surface.tag, h.collider.gameObject.layer))
                        {
                            surface = null;
                        }

                        if (surface != null)
                        {
                            break;
                        }
                    }

                    movableObject.transform.position = pos;
                }

                // The returned SurfaceId is the one the sweep found, but surfaceInfo may describe
                // another surface, since AboveGroundTest also accepts a Floor that is the first
                // surface on its line.
                if (surface != null)
                {
                    //lifting up to the ceiling

                    surfaceInfo = FindPermittedSurface(movableObject, rb, direction, idealPos, surface);

                    movableObject.transform.position = pos;

                    if (surfaceInfo != null)
                    {
                        return surface;
                    }
                }
            }

            Debug.Log($"SurfaceFinder: {movableObject.name} nothing found to sweep with");
            surfaceInfo = null;
            movableObject.transform.position = pos;
            // On the failure path the saved position is restored and isKinematic is reset from the
            // object's own setting.
            rb.isKinematic = movableObject.IsKinematic;
            return null;
        }

        

        /// <summary>
        /// Always true when the camera carries UnityARCameraNearFar. Otherwise the object's z must
        /// be below the camera's z minus ClosestObjectDistance; for example, camera z 0 and
        /// distance 1 need z below -1.
        /// </summary>
        bool IsCloseEnough(MovableObject movableObject)
        {
            if (Camera.gameObject.HasComponent<UnityARCameraNearFar>())
            {
                return true;
            }

            return movableObject.transform.position.z <
                   Camera.transform.position.z - Config.ClosestObjectDistance;
        }

        SurfaceInfo FindPermittedSurface(
            MovableObject movableObject,
            Rigidbody rb,
            Vector3 cameraDirection,
            Vector3 idealPos,
            SurfaceId idealSurfaceId)
        {
            // Phase one starts 100 units above the first contact and steps back toward the camera
            // along the view direction, testing each point. It stops once the depth gap to the
            // camera is no more than ClosestObjectDistance.
            movableObject.transform.position = idealPos.SetY(idealPos.y + 100);
            while (Mathf.Abs(movableObject.transform.position.z) - Mathf.Abs(Camera.transform.position.z) >
                   Config.ClosestObjectDistance)
            {
                movableObject.transform.position = movableObject.transform.position - cameraDirection * Step;
                var stepPosition = movableObject.transform.position;

                var result = SurfaceHelper.AboveGroundTest(
                    movableObject,
                    rb,
                    Camera.transform.position,
                    cameraDirection,
                    idealSurfaceId,
                    out var surfaceInfo);

                if (result == SurfaceHelper.AboveGroundTestResult.Found)
                {
                    return surfaceInfo;
                }

                // The test leaves the object at the camera; the next step goes on from this one.
                movableObject.transform.position = stepPosition;
            }

            // Phase two starts from the first contact and takes up to 15 steps along each
            // horizontal axis and diagonal, at most 1.5 units out on an axis.
            var directions = new List<Vector3>()
            {
                new Vector3(0, 0, -1),
                new Vector3(0, 0, 1),

                new Vector3(-1, 0, 0),
                new Vector3(1, 0, 0),

                new Vector3(-1, 0, -1),
                new Vector3(-1, 0, 1),

                new Vector3(1, 0, 1),
                new Vector3(1, 0, -1)
            };
            foreach (var direction in directions)
            {
                movableObject.transform.position = idealPos.SetY(idealPos.y);
                var position = movableObject.transform.position;
                for (int i = 0; i < 15; i++)
                {
                    movableObject.transform.position = position + direction * Step;
                    // Kept in a local because AboveGroundTest moves the object to the camera; the
                    // next step builds on this value, not on the transform.
                    position = movableObject.transform.position;
                    if (!IsCloseEnough(movableObject))
                    {
                        continue;
                    }

                    var result = SurfaceHelper.AboveGroundTest(
                        movableObject,
                        rb,
                        Camera.transform.position,
                        cameraDirection,
                        idealSurfaceId,
                        out var surfaceInfo);

                    if (result == SurfaceHelper.AboveGroundTestResult.Found)
                    {
                        return surfaceInfo;
                    }

                    // A wall ends only this direction; the next direction restarts at the first
                    // contact.
                    if (result == SurfaceHelper.AboveGroundTestResult.Wall)
                    {
                        break;
                    }
                }
            }

            Debug.DrawLine(
                movableObject.transform.position + Vector3.down * 100,
                movableObject.transform.position, Color.red, 10f);
            Debug.Log($"SurfaceFinder: Not found enough place for drop {movableObject.name}");

            return null;
        }
    }
}
