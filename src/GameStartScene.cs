/*
 * Lets the start scene preview and pick a character skin. ChangeRole shows one model from
 * skin_list, replays the change effect and stores the index in DataModel, while RotateLook spins
 * the preview.
 */
using UnityEngine;

public class GameStartScene : MonoBehaviour
{
    public Transform skinRoot;
    public GameObject[] skin_list;

    public GameObject changeSkinEffect;

    public PageLogin pageLogin;
    public PageMatching pageMatching;

    int curSkin = -1;

    public void ChangeRole(int idx)
    {
        if (idx < 0 || idx >= skin_list.Length)
        {
            return;
        }
        if (curSkin >= 0)
        {
            skin_list[curSkin].gameObject.SetActive(false);
        }
        curSkin = idx;
        skin_list[curSkin].gameObject.SetActive(true);

        // Deactivating and then activating restarts the effect even while it is still showing.
        changeSkinEffect.gameObject.SetActive(false);
        changeSkinEffect.gameObject.SetActive(true);

        CancelInvoke("HideChangeRoleEffect");
        Invoke("HideChangeRoleEffect", 1f);

        DataModel.Instance.curSkinId = curSkin;
    }

    void HideChangeRoleEffect()
    {
        changeSkinEffect.gameObject.SetActive(false);
    }

    public void RotateLook(float val)
    {
        skinRoot.Rotate(Vector3.up, val);
    }
}
