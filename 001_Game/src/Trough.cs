using UnityEngine;

/// <summary>
/// 餌場コンポーネント
/// </summary>
public class Trough : MonoBehaviour {

	/// <summary>
	/// スケルトンアニメーションコンポーネント
	/// </summary>
	[SerializeField]
	private Spine.Unity.SkeletonAnimation skeletonAnimation;

	/// <summary>
	/// アニメ状態
	/// </summary>
	private const string hitAnim = "hit";

	/// <summary>
	/// 落下先のターゲット
	/// </summary>
	private GameObject target;

	/// <summary>
	/// 速度
	/// </summary>
	private float vy;

	/// <summary>
	/// 落下先のターゲット
	/// </summary>
	public GameObject Target
	{
		get { return target; }
	}

	/// <summary>
	/// 速度
	/// </summary>
	[SerializeField]
	private float speed = 400.0f;

	/// <summary>
	/// 落下開始
	/// </summary>
	/// <param name="target"></param>
	public void Run(GameObject target)
	{
		this.target = target;
	}

	/// <summary>
	/// フレーム処理
	/// </summary>
	private void Update()
	{
		// Falling starts only after Run sets a target, and Hit clears it, which stops the fall.
		if (target == null)
		{
			return;
		}

		//落下処理

		//おいかけ
		Vector3 pos = transform.position;
		// The item follows the target horizontally, so it always lands on it; only y is simulated.
		pos.x = target.transform.position.x;
		//重力計算
		vy -= speed * Time.deltaTime;
		//落下
		pos.y += vy * Time.deltaTime;

		transform.position = pos;
	}

	/// <summary>
	/// フィーバー上昇の餌に当たった
	/// </summary>
	public void Hit()
	{
		target = null;
		if (skeletonAnimation != null)
		{
			// Hit is the only place the hit animation plays, and it plays once without looping.
			skeletonAnimation.state.SetAnimation(0, hitAnim, false);
		}
	}
}
