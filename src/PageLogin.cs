/*
 * Shows the login page with one tip picked at random from tips, and hides the page when login
 * ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class PageLogin : MonoBehaviour
{
    public Text TipText;
    public string[] tips;

    public void OnLogining()
    {
        gameObject.SetActive(true);
        TipText.text = "Tip: " + tips[Random.Range(0, tips.Length)];
    }

    public void OnLogined()
    {
        gameObject.SetActive(false);
    }
}
