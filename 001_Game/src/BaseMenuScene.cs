using UnityEngine;
using Game.Core.Data;
using Game.Core.Net;

/// <summary>
/// メニューのベースシーンクラス
/// </summary>
public class BaseMenuScene : BaseGameScene {
}
