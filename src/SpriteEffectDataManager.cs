/*
 * Keeps a saved list of sprite effects, each naming a target object or layer, an effect type, an
 * optional animation and a duration, and applies them to scene objects. OpenEffect and CloseEffect
 * add and remove entries through the SpriteEffectData holder, which also does the binary write and
 * read for this manager's save key. StartEffect walks the list, finds each target through the
 * graphic manager and adds the named effect component once per target. When the effect supports
 * strength, it drives that strength from 0 to 1 with a Timer, and when an animation is named it
 * plays that clip.
 */
using UnityEngine;
using Utage;
using System.IO;


// スプライトのエフェクト（初期はデストロイエフェクト）
public class SpriteEffectDataManager : MonoBehaviour, IAdvSaveData, IBinaryIO
{
    // Utageのエンジン
    public AdvEngine engine;

    // スプライトのエフェクトクラス
	public SpriteEffectData SpriteEffectData = new SpriteEffectData();
    
    // ゲームの各種データを保存しておくためのキー
    public string SaveKey { get { return "SpriteEffectDataManager"; } }

    // クリア
    public void OnClear()
    {
        this.SpriteEffectData.Clear();
    }
    
    // エフェクトリストに項目を追加する
	public void OpenEffect(AdvCommandSpriteEffectBase command)
   {
        this.SpriteEffectData.AddData(command);
    }
   // エフェクトリストから項目を削除する
	public void CloseEffect(AdvCommandSpriteEffectBase command)
    {
		this.SpriteEffectData.RemoveData(command);
    }

	// バイナリからエフェクトのデータに読み込む
    public void OnRead(BinaryReader reader)
	{
		// Reading restores only the list; no effect components are added until StartEffect runs.
		this.SpriteEffectData.Read(reader);
	}

    // エフェクトを開始するためのメソッド 引数は特にない
    public void StartEffect()
	{
		// エフェクトリストの項目がひとつ以上あったら
		if( this.SpriteEffectData.Data.Count > 0)
		{
            // エフェクトリストの要素一つ一つの時
            foreach (SpriteEffectData.SpriteEffectDataInPage data in this.SpriteEffectData.Data)
		    {
                // 対象のオブジェクトかレイヤーを探す
                GameObject target = engine.GraphicManager.FindObjectOrLayer(data.Target);
                // 見つからなければ警告する
                if (target == null)
                {
                    // A missing target is skipped with a warning so the remaining entries still
                    // run.
                    Debug.LogWarning("[SpriteEffectDataManager]" + data.Target + " is not found");
                    continue;
                }
                // 見つかればエフェクトを起動する
				StartEffect(target, data.ImageEffectType, data.AnimationName, data.Time);
			}
		}
	}
    // 対象にエフェクトを開始するための関数
	private void StartEffect(GameObject target, string imageEffectType, string animationName, float time)
    {
        // ターゲットがなければ終了
        if (target == null)
        {
            return;
        }

		// 既にエフェクトのコンポーネントがあるか
        SpriteEffect spriteEffect;
        // Only Compression, Destroyed and TiltDown are known; any other name is logged and returns
        // before anything is added.
        switch (imageEffectType)
        {
            case "Compression":
                spriteEffect = target.GetComponent<CompressionEffect>();
                break;
            case "Destroyed":
                spriteEffect = target.GetComponent<DestroyedEffect>();
                break;
            case "TiltDown":
                spriteEffect = target.GetComponent<TiltDownEffect>();
                break;
            default:
                Debug.LogError(imageEffectType + " is not find in Image effect patterns");
                return;
        }
        // 既にあるならこの処理をしない
        if (spriteEffect != null)
        {
            // An existing component of that type makes the call return, so repeated StartEffect
            // calls add no second component, timer or animation.
            return;
        }
        // エフェクトのコンポーネントを追加する
        switch (imageEffectType)
        {
			case "Compression":
				spriteEffect = target.AddComponent<CompressionEffect>();
                break;
            case "Destroyed":
				spriteEffect = target.AddComponent<DestroyedEffect>();
                break;
            case "TiltDown":
                spriteEffect = target.AddComponent<TiltDownEffect>();
                break;
			default:
				Debug.LogError(imageEffectType + " is not find in Image effect patterns");
				return;
		}

        // アニメーションを使うかどうか
        bool useAnimation = !string.IsNullOrEmpty(animationName);
        //エフェクトがストレングスかどうか
        bool useFade = spriteEffect is IImageEffectStrength;
        //もし IImageEffectStrength型だったら
        if (useFade)
		{
		    //Fade変数にspriteEffect変数のfadeに対応している変数を代入
            IImageEffectStrength fade = spriteEffect as IImageEffectStrength;
            //fadeがStart 0にする
			float start = 0;
			//fadeがEndの場合1にする
			float end = 1.0f;
			// Each timer tick sets Strength to x.GetCurve(start, end), so the strength moves from
			// 0 to 1 over the adjusted duration.
			Timer timer = target.gameObject.AddComponent<Timer>();
			// タイマーが終わったら自動で削除する
            timer.AutoDestroy = true;
			// 開始
			timer.StartTimer(
				engine.Page.ToSkippedTime(time), //サスペンド抜きの演出時間
				(x) => fade.Strength = x.GetCurve(start, end),//タイマー動作中に強度を更新
				(x) => { },//終了時に呼び出される関数
				0.0f
            );
        }
        // もしアニメーションをつかうなら
        if( useAnimation )
        {
            //設定データを探して
            AdvAnimationData advAnimationData = engine.DataManager.SettingDataManager.AnimationSetting.Find(animationName);
            // みつからなかったら
            if(advAnimationData == null)
            {
                // This return comes after the effect component and any fade timer were added, so
                // the effect stays on the target without an animation.
                Debug.LogError("Animation " + animationName + " is not found");
                return;
            }
			AdvAnimationPlayer animationPlayer = target.gameObject.AddComponent<AdvAnimationPlayer>();
			// 自動で削除するかどうか
            animationPlayer.AutoDestory = true;
            // セーブするかどうか
            animationPlayer.EnableSave = true;
            //再生する
            animationPlayer.Play(
				advAnimationData.Clip,
                engine.Page.SkippedSpeed,//スキップの時のスピード
                ()=> { } //終了時の処理
			);
        }
    }

	// エフェクトのデータをバイナリに変えて保存
    public void OnWrite(BinaryWriter writer)
	{
		// Writing and reading both go through SpriteEffectData, so its Write and Read must use the
		// same layout.
		this.SpriteEffectData.Write(writer);
    }
}
