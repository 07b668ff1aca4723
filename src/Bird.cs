/*
 * Controls the player character. Taps inside the safe input band reset its vertical velocity and
 * push it up, its tilt follows its vertical speed, and collisions and triggers are reported to
 * GameManager and AudioManager. GameManager turns it on with SetEnabled(true) and ImpulseUp,
 * checks isDead every frame to end the game, and calls Reset on restart. Any collision marks the
 * bird dead and turns input off.
 */
using System;
using UnityEngine;

public class Bird : MonoBehaviour
{
    /// <summary>
    /// These are the tilt limits: +15 degrees when rising fast and −15 when falling fast, blended
    /// in UpdateRotation.
    /// </summary>
    private Vector3 _fromRotation = new Vector3(0f, 0f, 15f);

    private Vector3 _toRotation = new Vector3(0f, 0f, -15f);

    public float TouchForce;

    public AudioManager AudioManager;

    private bool _inputEnabled;

    private Vector2 _forceVector;

    private bool _dead;

    private GameManager _gameManager;

    private void Awake()
    {
        // The force vector is built once here, so changing TouchForce after Awake does not change
        // the impulse.
        _forceVector = new Vector2(0f, TouchForce);
        _gameManager = FindObjectOfType<GameManager>();
    }

    private void Start()
    {
        _inputEnabled = false;
        _dead = false;
    }

    private void Update()
    {
        UpdateInput();
        UpdateRotation();
    }

    public void Reset()
    {
        _inputEnabled = false;
        _dead = false;
        SetEnabled(false);
        GetComponent<SkeletonAnimation>().animationName = "fly";
    }

    private void UpdateInput()
    {
        if (!_inputEnabled)
        {
            return;
        }

        // Only the Began phase of the first touch counts; held or moving touches return early, so
        // one finger press gives one impulse.
        if (!Input.GetMouseButtonDown(0) && Input.touchCount <= 0)
        {
            return;
        }

        var screenPos = Vector2.zero;
        if (Input.touchCount > 0)
        {
            var touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                screenPos = touch.position;
            }
            else
            {
                return;
            }
        }

        if (screenPos != Vector2.zero)
        {
            var viewportPos = Camera.main.ScreenToViewportPoint(screenPos);
            // The screen position is converted to viewport units because SafeRectInput is given in
            // 0–1 viewport coordinates.
            if (GameManager.SafeRectInput.Contains(viewportPos))
            {
                ImpulseUp();
            }
        }
    }

    private void UpdateRotation()
    {
        if (isDead())
        {
            transform.eulerAngles = Vector3.zero;
        }
        else
        {
            var maxSpeed = 5f;
            float t = 0f;
            if (rigidbody2D.velocity.y > 0f)
            {
                // t maps vertical speed, capped at 5, onto 0..1. Rising at 2 gives t = 0.5 − 2/10
                // = 0.3, so z = 15 − 30 × 0.3 = 6 degrees. At rest t is 0.5 (level), and falling
                // at 5 or faster gives t = 1 (−15).
                t = 0.5f - Mathf.Min(Mathf.Abs(rigidbody2D.velocity.y), maxSpeed)/(maxSpeed*2f);
            }
            else
            {
                t = Mathf.Min(Mathf.Abs(rigidbody2D.velocity.y), maxSpeed)/(maxSpeed*2f) + 0.5f;
            }
            transform.eulerAngles = Vector3.Lerp(_fromRotation, _toRotation, t);
        }
    }

    private void Dead()
    {
        _inputEnabled = false;
        _dead = true;
    }

    public void ImpulseUp()
    {
        if (renderer.IsVisibleFrom(Camera.main))
        {
            // Velocity is zeroed first so every tap gives the same lift, however fast the bird was
            // falling.
            rigidbody2D.velocity = Vector2.zero;
            rigidbody2D.AddForce(_forceVector);
            AudioManager.PlayTapBird();
        }
    }

    public void SetEnabled(bool enabled)
    {
        _inputEnabled = enabled;
        // The body is kinematic while disabled, so gravity does not move the bird in the pregame
        // or pause states.
        rigidbody2D.isKinematic = !enabled;
        if (enabled)
        {
            GetComponent<SkeletonAnimation>().animationName = "fly";
        }
    }

    public bool isDead()
    {
        return _dead;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.tag.Equals("Ground"))
        {
            GetComponent<SkeletonAnimation>().animationName = "death";
            // isDead is checked before Dead() runs at the end, so the sound plays only on the
            // first collision.
            if (!isDead())
            {
                AudioManager.PlayFall();
            }
        }
        else if (collision.gameObject.tag.Equals("Tree"))
        {
            // Only the normal of the first contact point decides which animation is chosen.
            if (collision.contacts[0].normal.x < 0f && collision.contacts[0].normal.y == 0f)
            {
                GetComponent<SkeletonAnimation>().animationName = "wallcrash";
            }
            else if (collision.contacts[0].normal.y < 0f)
            {
                GetComponent<SkeletonAnimation>().animationName = "hit";
            }
            else
            {
                GetComponent<SkeletonAnimation>().animationName = "death";
            }
            if (!isDead())
            {
                AudioManager.PlayHit();
            }
        }
        Dead();
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.tag.Equals("Star"))
        {
            _gameManager.IncrementStarsScore();
            AudioManager.PlayStar();
        }
        else if (collider.tag.Equals("TrunkHole"))
        {
            _gameManager.IncrementTrunksScore();
            AudioManager.PlayTreeCount();
        }
        // Every trigger object the bird enters is destroyed, whatever its tag.
        DestroyObject(collider.gameObject);
    }
}
