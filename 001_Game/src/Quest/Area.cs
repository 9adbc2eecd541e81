using UnityEngine;
using System;

using Game.Core.Data;

namespace Quest
{
	/// <summary>
	/// エリアクラス
	/// </summary>
	public class Area : MonoBehaviour
	{
		/// <summary>
		/// 情報クラス
		/// </summary>
		[Serializable]
		public class Info
		{
			public string name;			//エリアの名称
			public int id;			//エリアID
			public Color color;			//エリアの色
			public bool canPlay;			//プレイ可能か？
		}

		[SerializeField]
		private int num;					//海の番号
		[SerializeField]
		private Stage[] stages;				//ステージ情報配列
		[SerializeField]
		private Route[] routes;				//ルート情報配列
		[SerializeField]
		private GameObject startBoat;			//スタート地点の船
		[SerializeField]
		private GameObject goalBoat;				//ゴール地点の船
		[SerializeField]
		private Route routeNextStage;			//次のステージへのルート( Infinityモード )
		[SerializeField]
		private GameObject frontObject;		//前に表示するオブジェクト

		private bool isClear;

		private Info[] infos;				//情報配列

		public int Num
		{
			set
			{
				num = value;
			}

			get
			{
				return num;
			}
		}

		void Start()
		{
			// One ship prefab is created under both the start and goal boat transforms whenever
			// the area starts.
			SetShip();
		}

		/// <summary>
		/// 情報配列を生成する
		/// </summary>
		/// <param name="number">Number.</param>
		public void CreateInfos( int number )
		{
			// Only the first call allocates; later calls keep the existing array whatever number
			// they pass.
			if( infos != null )
			{
				//すでに作成されている場合は抜ける
				return;
			}

			this.infos = new Info[number];
			for( int i = 0 ; i < this.infos.Length ; i++ )
			{
				this.infos[i] = new Info();
			}
		}

		/// <summary>
		/// 情報配列の数を返す
		/// </summary>
		/// <returns>The info length.</returns>
		public int GetInfoLength()
		{
			return this.infos.Length;
		}

		/// <summary>
		/// エリア名の設定
		/// </summary>
		/// <param name="areaName">エリア名</param>
		/// <param name="difficulty">難易度</param>
		public void SetAreaName( string areaName, int difficulty )
		{
			// Every per-difficulty accessor needs CreateInfos called first and a difficulty below
			// its count.
			this.infos[difficulty].name = areaName;
		}

		/// <summary>
		/// エリア名の取得
		/// </summary>
		/// <param name="difficulty">難易度</param>
		/// <returns>エリア名</returns>
		public string GetAreaName( int difficulty )
		{
			return this.infos[difficulty].name;
		}

		/// <summary>
		/// エリアの色の設定
		/// </summary>
		/// <param name="color">エリアの色</param>
		/// <param name="difficulty">難易度</param>
		public void SetAreaColor( Color color, int difficulty )
		{
			this.infos[difficulty].color = color;
		}

		/// <summary>
		/// エリアの色
		/// </summary>
		/// <param name="difficulty">難易度</param>
		/// <returns>The area color.</returns>
		public Color GetAreaColor( int difficulty )
		{
			return this.infos[difficulty].color;
		}

		/// <summary>
		/// エリアのIDを設定する
		/// </summary>
		/// <param name="id">エリアのID</param>
		/// <param name="difficulty">難易度</param>
		public void SetId( int id, int difficulty )
		{
			this.infos[difficulty].id = id;
		}

		/// <summary>
		/// エリアのIDを取得する
		/// </summary>
		/// <returns>エリアのID</returns>
		/// <param name="difficulty">難易度</param>
		public int GetId( int difficulty )
		{
			return this.infos[difficulty].id;
		}

		/// <summary>
		/// エリアのプレイ可能フラグ設定
		/// </summary>
		/// <param name="canPlay">プレイ可能かどうか</param>
		/// <param name="difficulty">難易度</param>
		public void SetCanPlay( bool canPlay, int difficulty )
		{
			this.infos[difficulty].canPlay = canPlay;
		}

		/// <summary>
		/// プレイ可能かどうか
		/// </summary>
		/// <param name="difficulty">難易度</param>
		/// <returns>プレイ可能かどうか</returns>
		public bool GetCanPlay( int difficulty )
		{
			return this.infos[difficulty].canPlay;
		}

		/// <summary>
		/// ステージの情報取得
		/// </summary>
		public Stage[] Stages
		{
			get
			{
				return this.stages;
			}
		}

		/// <summary>
		/// 経路の情報取得
		/// </summary>
		public Route[] Routes
		{
			get
			{
				return this.routes;
			}
		}

		/// <summary>
		/// スタート船の取得
		/// </summary>
		public GameObject StartBoat
		{
			get
			{
				return this.startBoat;
			}
		}

		/// <summary>
		/// ゴール船の取得
		/// </summary>
		public GameObject GoalBoat
		{
			get
			{
				return this.goalBoat;
			}
		}

		/// <summary>
		/// 次ステージへの経路取得
		/// </summary>
		public Route RouteNextStage
		{
			get
			{
				return this.routeNextStage;
			}
		}

		/// <summary>
		/// クリア判定取得
		/// </summary>
		public bool IsClear
		{
			set
			{
				this.isClear = value;
			}

			get
			{
				return this.isClear;
			}
		}

		/// <summary>
		/// 有効時処理
		/// </summary>
		void OnEnable()
		{
			//前に表示するオブジェクトを表示する
			if( this.frontObject != null )
			{
				this.frontObject.SetActive( true );
			}
		}

		/// <summary>
		/// 無効時処理
		/// </summary>
		void OnDisable()
		{
			//前に表示するオブジェクトを非表示にする
			if( this.frontObject != null )
			{
				this.frontObject.SetActive( false );
			}
		}

		/// <summary>
		/// 指定のボートに置き換える
		/// </summary>
		/// <param name="prefab">ボートのプレハブ</param>
		public void SetBoat( GameObject prefab )
		{
		}

		/// <summary>
		/// 船再設置
		/// </summary>
		private void SetShip()
		{
			GameObject prefab = CommonScene.GetInstance().GetQuestShipPrefab();
			// Both boat references must be assigned, or this throws.
			Utility.CreateGameObject ( prefab, this.startBoat.transform );
			Utility.CreateGameObject ( prefab, this.goalBoat.transform );
		}
	}
}
