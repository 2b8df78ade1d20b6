/*
 * Renders and sizes a player's snowball and reports its contacts. Each frame, Update spins the
 * ball more slowly as it grows and grows size toward the owner's scoreScale. It moves the trail
 * width, shadow, heights and particle radius along with the size. Trigger callbacks forward
 * contacts with balls, bodies and obstacles to GamePlayer.
 */
using UnityEngine;

public class Snowball : MonoBehaviour
{
    public GamePlayer gamePlayer;

    public SnowballPeople snowballPlayer;
    public SnowballTrail snowballTrail;

    public Transform shadow;

    public ParticleSystem movingEffect;

    public float MAX_SIZE = 5f;

    private float rollSpeed;
    private float size;

    public float rollSpeedInit;
    public float sizeInit;

    float upt;

    public float GetSize()
    {
        return size;
    }

    public void AddSize(float add)
    {
        size += add;
    }

    public void Reset()
    {
        shadow.gameObject.SetActive(false);
        rollSpeed = rollSpeedInit;
        size = sizeInit;

        snowballTrail.trailRenderer.Clear();

        // Higher player ids get lower sorting orders, so their trails draw beneath those of lower
        // ids.
        snowballTrail.trailRenderer.sortingOrder = -(int)gamePlayer.id;

        movingEffect.gameObject.SetActive(false);
    }

    public void OnDie()
    {
        shadow.gameObject.SetActive(false);
        movingEffect.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (gamePlayer.moveVector2 == Vector2.zero)
        {
            movingEffect.gameObject.SetActive(false);
            rollSpeed = 0;
        }
        else
        {
            if (movingEffect.gameObject.activeSelf == false)
            {
                movingEffect.gameObject.SetActive(true);
            }
        }

        transform.Rotate(Vector3.left * rollSpeed * -Time.deltaTime);

        --upt;
        if (upt > 0)
        {
            return;
        }

        if (shadow.gameObject.activeSelf == false)
        {
            shadow.gameObject.SetActive(true);
        }

        // Grows by 0.01 per frame and never shrinks except on Reset; for example, going from 1 to
        // a scoreScale of 2 takes 100 frames.
        if (size < gamePlayer.scoreScale)
        {
            size += 0.01f;
        }

        // Once MAX_SIZE is reached, size is clamped, and the trail, shadow, heights and scale keep
        // their last values.
        if (size < MAX_SIZE)
        {
            snowballTrail.trailRenderer.startWidth = size;
            shadow.localScale = Vector3.one * 1.7f * size;
            shadow.position = Vector3.zero;
            // Raises the ball's parent by size / 1.5 so a larger ball still rests on the ground,
            // and moves the character back by the same amount.
            transform.parent.localPosition = new Vector3(transform.parent.localPosition.x, size / 1.5f, transform.parent.localPosition.z);
            snowballPlayer.transform.localPosition = new Vector3(snowballPlayer.transform.localPosition.x, snowballPlayer.transform.localPosition.y, -2f + -size / 1.5f);
            transform.localScale = Vector3.one * size;
        }
        else
        {
            size = MAX_SIZE;
        }

        shadow.position = new Vector3(transform.position.x, 0.2f, transform.position.z);

        // Reparenting takes the shadow out of the ball's spinning hierarchy; its world position is
        // set directly each frame.
        if (shadow.parent != gamePlayer.transform.parent)
        {
            shadow.SetParent(gamePlayer.transform.parent);
        }

        // For example, a rollSpeedInit of 360 at size 2 spins 180 degrees per second, and 270
        // during a 1.5 boost.
        rollSpeed = gamePlayer.speedEffectAdd * rollSpeedInit / size;

        var m = movingEffect.shape;
        m.radius = size;

        upt = 1f;
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("SnowBall"))
        {
            gamePlayer.OnCollisionBallEvent(other);
        }
        else if (other.CompareTag("Role"))
        {
            gamePlayer.OnCollisionRoleEvent(other);
        }
        else if (other.CompareTag("Impediment"))
        {
            if (gamePlayer.isME == true)
            {
                VibrateHelper.Vibrate(10);
            }

            // Touching an impediment freezes movement; OnTriggerExit restores it.
            gamePlayer.canMove = false;
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("SnowBall"))
        {
            gamePlayer.OnCollisionBallEvent(other);
        }
        else if (other.CompareTag("Role"))
        {
            gamePlayer.OnCollisionRoleEvent(other);
        }
        if (other.CompareTag("Impediment"))
        {
            gamePlayer.canMove = false;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Impediment"))
        {
            gamePlayer.canMove = true;
        }
    }
}
