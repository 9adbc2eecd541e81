/*
 * Shows one friend's row in the friend-race invite list: the arena rank, the trophy count, a
 * two-digit character level drawn from digit sprites, and a call button that toggles whether this
 * friend is selected. SetupFriendRaceInfo fills the row and clears the selection.
 * OnClickCallButton flips the selection, recolors the button, and reports the getUserID value with
 * the new state to the matching lobby.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Friend
{
    public class FriendRaceInviteFriendList : FriendList
    {
        [SerializeField]
        private Text arenaRank;
        [SerializeField]
        private Text trophyCount;
        [SerializeField]
        private Button callButton;

        // レベル数字スプライト
        [SerializeField]
        private Sprite[] levelNumberSprites = new Sprite[10];
        [SerializeField]
        private Image[] lvNum = new Image[2];

        private bool isPressed ;
        private Color offColor = new Color ( 0.5f , 0.5f , 0.5f );
        private Color onColor = new Color( 1f , 1f , 1f );

        //----------------------------------------------
        //初期化処理

        public void Awake(){
            this.isPressed = false ;
            this.callButton.image.color = offColor ;
        }

        //--------------------------------------------------------
        //フレンドレース記録とキャラレベルをセットアップ

        public void SetupFriendRaceInfo( int arenaRank , int trophyCount , int charaLevel ){
            this.arenaRank.text	=	arenaRank.ToString( ) ;	//フレンドレースランク
            this.trophyCount.text	=	trophyCount.ToString( ) ;	//取得トロフィー

            // Resets selection so a reused row starts unselected; this only changes local state,
            // and the lobby is not told.
            this.isPressed = false ;
            this.callButton.image.color = offColor ;

            // A zero rank shows "-" in place of the number written above.
            if ( arenaRank == 0 ){
                this.arenaRank.text = "-" ;
            }

            // ---------------------------------------
            // キャラレベルを設定
            
            if ( charaLevel > 0  ){
                
                // 10の桁で処理を分岐するための倍率を取得
                int digitRate = charaLevel / 10 ;
                
                // 二桁だった場合
                if ( digitRate > 0 ){
                    // 十の位のスプライトを設定
                    this.lvNum[ 0 ].sprite      =   this.levelNumberSprites[ digitRate ];	// レベル

                    // 左側には数字が入るはずなので、表示にしておく
                    this.lvNum[ 0 ].gameObject.SetActive( true ) ;
                    
                }
                else{
                    // 数字では無かったら、非表示にしておく
                    this.lvNum[ 0 ].gameObject.SetActive( false ) ;
                }

                // Reduces the level to its ones digit. For example, level 37 gives digitRate 3,
                // which picks sprite 3 for the tens image, and 37 % 30 leaves 7 for lvNum[1].
                // Levels of zero or less skip this block and leave both images unchanged.
                if ( digitRate > 0 ){
                    // 二桁だった場合、一の位を見ないように計算しておく
                    charaLevel %= ( digitRate * 10 ) ;
                }
                
                // 取得したスプライトを設定
                this.lvNum[ 1 ].sprite      =   this.levelNumberSprites[ charaLevel ];	// レベル
                
                
            }
        }

    	//--------------------------------------------------
    	//ボタンを押された時の処理

        public void OnClickCallButton(){
            Debug.Log( "OnClickCallButton" ) ;
            Game.Sound.SoundPlayer.PlaySe( SoundConstants.SE_BUTTON , false ) ;
            // Each press flips the state, which drives both the button tint and the lobby call
            // below.
            this.isPressed = !this.isPressed ;
            
            this.callButton.image.color = this.isPressed ? this.onColor : this.offColor ;
            FriendRaceMenu.FriendRaceMenu.GetMatchingLobby( ).SelectCallPlayer( getUserID() , this.isPressed ) ;
        }

    }
}
