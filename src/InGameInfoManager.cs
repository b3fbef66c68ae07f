/*
 * Shows info about a tapped enemy during play. ShowInfo darkens around the visual and fills the UI
 * enemy bar. For a moving enemy, it also spawns a ghost copy that plays out the enemy's next move
 * across the playfield. The component is enabled only while info is shown, so Update can close it
 * on a left-half tap. HideInfo disables it, and OnDisable then removes the ghost and darken.
 * LoadGame must run before a ghost moves, because Move reads _playfield.
 */
using System.Collections;
using System.Collections.Generic;
using Pelrimex.Animations;
using Pelrimex.Engine;
using Pelrimex.Ui;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

public class InGameInfoManager : MonoBehaviour
{
    [SerializeField] private UiManager _uiManager;
    [SerializeField] private Material _ghostMaterial;
    [SerializeField] private GameObject _darken;
    [SerializeField] private float _ghostMoveSpeed = 3f;

    private Playfield _playfield;
    private EventSystem _eventSystem;
    private BaseEnemyVisual _currentGhost;
    private bool waitUntilNoTouch;

    private void Awake()
    {
        _eventSystem = EventSystem.current;
    }

    private void OnDisable()
    {
        if (_currentGhost)
        {
            Destroy(_currentGhost.gameObject);
        }

        _darken.SetActive(false);
    }

    private void Update()
    {
        // Skips input until the button is released, so the tap that opened the info does not also
        // close it.
        if (waitUntilNoTouch)
        {
            if (!Input.GetMouseButton(0))
            {
                waitUntilNoTouch = false;
            }

            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            // Taps on the right half of the screen leave the info open; only left-half taps close
            // it.
            if (Input.mousePosition.x > Screen.width * 0.5f)
            {
                return;
            }

            HideInfo();
        }
    }

    public void LoadGame(Game game)
    {
        _playfield = game.Playfield;
        HideInfo();
    }

    public void HideInfo()
    {
        _uiManager.ShowEnemyBar(null);
        // Disabling stops Update and triggers OnDisable, which destroys the ghost and hides the
        // darken.
        enabled = false;
    }

    public void ShowInfo(BaseEnemyVisual enemyVis, Enemy enemy)
    {
        if (enemyVis == null)
        {
            HideInfo();
            return;
        }

        if (enemy != null)
        {
            switch (enemy.Info.Id)
            {
                // These tile ids close any open info instead of showing it.
                case TileId.Coin:
                case TileId.Heart:
                case TileId.Key:
                case TileId.Chest:
                case TileId.Sign:
                case TileId.Npc:
                case TileId.Flag:
                    HideInfo();
                    return;
            }
        }

        enabled = true;
        waitUntilNoTouch = true;

        // Only one ghost exists at a time; showing info for another enemy destroys the previous
        // one.
        if (_currentGhost)
        {
            Destroy(_currentGhost.gameObject);
        }

        _darken.transform.position = enemyVis.transform.position;
        _darken.SetActive(true);
        _uiManager.ShowEnemyBar(enemyVis.InfoData);

        // A visual without an enemy gets the bar and darken but no ghost.
        if (enemy == null)
        {
            return;
        }

        var info = enemy.Info;

        var vxs = info.MoveVx;
        var vys = info.MoveVy;

        // Movement patterns cycle through MovementIndex, and an empty pattern counts as 0. For
        // example, MoveVx {1, 2} with MovementIndex 3 and PremoveVx 1 gives 2 + 1 = 3 steps.
        var vx = (vxs.Length == 0 ? 0 : vxs[enemy.MovementIndex % vxs.Length]) + info.PremoveVx;
        var vy = vys.Length == 0 ? 0 : vys[enemy.MovementIndex % vys.Length];

        // An enemy with no movement gets the darken and bar but no ghost.
        if (vx == 0 && vy == 0)
        {
            return;
        }

        _currentGhost = Instantiate(enemyVis);
        // Disabling the copy's visual component stops its Update and similar callbacks from
        // running.
        _currentGhost.enabled = false;

        // The ghost faces up unless the vertical step is negative. The end facing uses the next
        // pattern entry.
        bool faceUpAtStart = vys.Length == 0 || vys[enemy.MovementIndex % vys.Length] >= 0;
        bool faceUpAtEnd = vys.Length == 0 || vys[(enemy.MovementIndex + 1) % vys.Length] >= 0;
        _currentGhost.FaceUpDown(faceUpAtStart);

        var renderers = _currentGhost.GetComponentsInChildren<SpriteRenderer>();

        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].sharedMaterial = _ghostMaterial;
            renderers[i].rendererPriority = renderers[i].rendererPriority + 1;
        }

        // The coroutine runs on the ghost, so destroying the ghost also stops the animation.
        _currentGhost.StartCoroutine(Move(_currentGhost.transform, renderers, enemy.FacingLeft, vx, vy, faceUpAtEnd));
    }

    private IEnumerator Move(Transform trans, SpriteRenderer[] renderers, bool facingLeft, int vx, int vy, bool faceUpAtEnd)
    {
        var positions = new List<(Vector3 pos, bool facingLeft)> { (trans.position, facingLeft) };

        // Rounds x to the nearest column; for example, 2.6 becomes FloorToInt(3.1), which is 3.
        var x = Mathf.FloorToInt(trans.position.x + 0.5f);

        for (int i = 0; i < vx; i++)
        {
            // Each horizontal step comes from the playfield, which may change the facing. Height
            // rises linearly, so the last of the vx steps reaches a total of vy.
            var nextResult = _playfield.MoveOne(x, facingLeft);

            x = nextResult.NewX;
            facingLeft = nextResult.NewFacingLeft;

            positions.Add((new Vector3(x, trans.position.y + vy * (i + 1) / (float)vx, 0), facingLeft));
        }

        // With no horizontal steps, a single waypoint vy above the start is added, so the loop has
        // a segment to play.
        if (positions.Count <= 1)
        {
            positions.Add((trans.position + Vector3.up * vy, facingLeft));
        }

        int lastIndex = -1;

        float t = 0;
        // t counts segments between waypoints, at _ghostMoveSpeed segments per second; with the
        // default of 3, that is three cells per second.
        while (t < positions.Count - 1)
        {
            int ind = Mathf.FloorToInt(t);

            // Flips the sprites only when a new segment begins, not on every frame.
            if (ind != lastIndex)
            {
                lastIndex = ind;

                for (int i = 0; i < renderers.Length; i++)
                {
                    renderers[i].flipX = positions[ind].facingLeft;
                }
            }

            trans.position = Vector3.Lerp(positions[ind].pos, positions[ind + 1].pos, t - ind);
            yield return null;

            t += Time.deltaTime * _ghostMoveSpeed;
        }

        // The loop stops before t lands exactly on the end, so the ghost is snapped to the final
        // waypoint.
        var lastPos = positions[positions.Count - 1];

        trans.position = lastPos.pos;

        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].flipX = lastPos.facingLeft;
        }

        // Only up/down visuals get their end-of-move facing applied.
        if (_currentGhost is UpDownEnemyVisual { } upDownVisual)
        {
            upDownVisual.FaceUpDown(faceUpAtEnd);
        }
    }
}
