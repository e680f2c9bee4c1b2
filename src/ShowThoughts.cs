/*
 * Shows a thought bubble above the first character placed on the active AR plane, with a randomly
 * chosen other character it wants. It watches PlaneManager selections to subscribe to the active
 * plane's OnPlaceEvent. It completes, unsubscribing and destroying itself, when the wanted
 * character is placed or after a timeout. PlaneManager must be injected before Start runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DRARITEC;
using DRARITEC.Manipulation.Controllers;
using DRARITEC.Manipulation.Surface;
using UnityDI;
using UnityDI.SceneObjectBinding;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.iOS;

public class ShowThoughts : SceneObject
{
    [SerializeField] private GameObject _container;
    [SerializeField] private Image _desiredCharImage;
    [SerializeField] private int _timeoutToHide;
    private CharacterMovableObject _desiredChar;
    private CharacterMovableObject _movableObject;
    private IPlaceInterface _surface;
    [Dependency]public IPlaneManager PlaneManager { get; private set; }

    public void Start()
    {
        PlaneManager.ActivePlaneSelected += OnSelect;
    }

    private void OnSelect(ARPlane plane)
    {
        if (plane != null)
        {
            if (_surface != null)
            {
                _surface.OnPlaceEvent -= OnPlace;
            }
            // The event is raised after the setter stores the value, so ActivePlane here is the
            // plane that was just passed in.
            _surface = PlaneManager.ActivePlane;
            _surface.OnPlaceEvent += OnPlace;
        }
    }

    public void Update()
    {
        if (_movableObject  )
        {
            var pos = _movableObject.transform.position;
            // Raises the anchor to the top of the character's collision bounds, then writes its
            // screen coordinates directly into this UI transform's position.
            pos.y = _movableObject.Collision.GetBounds().max.y;
            var screenPos = Camera.main.WorldToScreenPoint(pos);
            transform.position = screenPos;
        }
    }

    private void InitHint()
    {
    }

    /// <summary>
    /// The first CharacterMovableObject placed becomes the thinker, and other objects placed before
    /// it are ignored. Later placements complete only when their name matches the wanted character.
    /// </summary>
    private void OnPlace(MovableObject movableobject)
    {
        if (_movableObject == null) // set bear
        {
            if (movableobject is CharacterMovableObject)
            {
                _movableObject = movableobject as CharacterMovableObject;
                _container.SetActive(true);
                var all = FindObjectsOfType<CharacterMovableObject>().ToList();
                // Filters by name, so any other character sharing the thinker's name is excluded
                // too.
                all = all.FindAll(c => c.name != _movableObject.name);
                Debug.Log(all.Count);
                // With no other character there is nothing to wish for.
                if (all.Count == 0)
                {
                    Complete();
                    return;
                }
                // The integer Random.Range excludes its upper bound, so any index in the list can
                // be picked.
                _desiredChar = all[UnityEngine.Random.Range(0,all.Count)];
                _desiredCharImage.sprite = _desiredChar.SpriteForPanel;
                StartCoroutine(HideByTimeout());
            }
        }
        else if (movableobject.name == _desiredChar.name)
        {
            Complete();
        }
    }

    private void Complete()
    {
        // _surface is set whenever this runs, because OnPlace is subscribed only through _surface.
        _surface.OnPlaceEvent -= OnPlace;
        PlaneManager.ActivePlaneSelected -= OnSelect;
        StopAllCoroutines();
        Destroy(gameObject);
    }

    /// <summary>
    /// Completes after _timeoutToHide seconds, unless Complete has already stopped the coroutine.
    /// </summary>
    IEnumerator HideByTimeout()
    {
        yield return new WaitForSeconds(_timeoutToHide);
        Complete();
    }
}
