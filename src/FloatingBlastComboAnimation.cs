/*
 * Shows a floating combo label. Init places and shrinks this object, spawns the prefab chosen by
 * combo size and activates it. RunAnimation then grows it, fades its sprites while drifting
 * upward, and fires the stored callback after initialDelay plus duration. RunAnimation uses the
 * child that Init creates, so Init must run first.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class FloatingBlastComboAnimation : MonoBehaviour {
	[Header("Animation controls")]
	public float initialDelay;
	public float duration;
	public float verticalMovement;
	
	[Header("Assets")]
	public List<GameObject> comboPrefabs;
	
	private GameObject _child;
	private Action _onComplete;
	
	public void Init(int comboAmount, Vector3 position, bool runAnimation = true, Action onComplete = null) {
		transform.position = position;
		transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
		
		// A combo of 2 picks index 0, and larger combos reuse the last prefab: with 4 prefabs, a
		// combo of 9 gives index 3.
		int comboPrefabIndex = Math.Min(comboAmount - 2, comboPrefabs.Count-1);
		GameObject comboPrefab = comboPrefabs[comboPrefabIndex];

		_child = Instantiate(comboPrefab, transform);
		SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
		foreach (var spriteRenderer in spriteRenderers) {
			spriteRenderer.sortingOrder = 3;
			spriteRenderer.color = Color.white;
		}

		_onComplete = onComplete;
		
		Enable();
		
		if (runAnimation) RunAnimation();
	}

	public void RunAnimation() {
		// The scale-up lasts initialDelay, so it ends just as the fade and rise start.
		transform.DOScale(1, initialDelay).SetEase(Ease.InOutBack);
		SpriteRenderer[] spriteRenderers = _child.GetComponentsInChildren<SpriteRenderer>();
		foreach (var spriteRenderer in spriteRenderers) {
			spriteRenderer.DOFade(0, duration).SetEase(Ease.InCubic).SetDelay(initialDelay);
		}
		transform.DOLocalMoveY(transform.localPosition.y + verticalMovement, duration, false).SetEase(Ease.OutCubic).SetDelay(initialDelay);
		DOVirtual.DelayedCall(duration + initialDelay, () => {
			_onComplete?.Invoke();
		});
	}
	
	public void Enable() => gameObject.SetActive(true);
	public void Disable() => gameObject.SetActive(false);
}
