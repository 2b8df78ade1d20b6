/*
 * Steers one GamePlayer as a bot. It turns left or right when the player reaches an edge and is
 * not already turning, and on a random timer it picks left, right or straight.
 */
using UnityEngine;

/// <summary>
/// Bot steering: a random turn or straight run every 0.5 to 2 seconds, and a turn at the edge.
/// </summary>
public class AIControll : MonoBehaviour
{
    public GamePlayer gamePlayer;

    float nextTime;

    public static Vector2 RandomDir()
    {
        float a = Random.Range(0f, Mathf.PI * 2f);
        return new Vector2(Mathf.Cos(a), Mathf.Sin(a));
    }

    public void Reset()
    {
        // The next choice falls 0.5 to 2 s ahead; nextTime starts at 0, so the first Update
        // chooses at once unless Reset was called.
        nextTime = Time.time + Random.Range(0.5f, 2f);
    }

    void Update()
    {
        if (gamePlayer.IsEdging && !gamePlayer.IsTurning)
        {
            Steer(Random.Range(0, 2));
        }
        if (Time.time >= nextTime)
        {
            Reset();
            Steer(Random.Range(0, 3));
        }
    }

    void Steer(int how)
    {
        Vector2 dir = gamePlayer.moveVector2 == Vector2.zero ? RandomDir() : gamePlayer.moveVector2;
        if (how == 0)
        {
            gamePlayer.SetLeft(dir);
        }
        else if (how == 1)
        {
            gamePlayer.SetRight(dir);
        }
        else
        {
            gamePlayer.SetLine(dir);
        }
    }
}
