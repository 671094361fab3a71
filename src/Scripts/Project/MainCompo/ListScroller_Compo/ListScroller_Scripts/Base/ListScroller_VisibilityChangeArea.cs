using UnityEngine;

namespace ListScrollerCollections
{
    /// <summary>
    /// ボタンの表示率を計算するエリア
    /// The list's visible band, with a fading area at each end: a button is fully visible between the two areas,
    /// fades out across the top area (upwards) and the bottom area (downwards), and is hidden outside them.
    /// </summary>
    public class ListScroller_VisibilityChangeArea : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        protected RatioSensor2D topArea;
        [SerializeField]
        protected RatioSensor2D bottomArea;
        #endregion

        #region Method

        /// <summary>
        /// 縦スクロールの時、ワールド座標のyで表示率(0～1)を取得
        /// </summary>
        public float RetrieveVisibilityRatioByHeight(float _yPos)
        {
            return RetrieveVisibilityRatio(topArea.RetrieveHeightWorldDistanceRatio(_yPos),
                bottomArea.RetrieveHeightWorldDistanceRatio(_yPos));
        }

        /// <summary>
        /// 横スクロールの時、ワールド座標のxで表示率(0～1)を取得
        /// </summary>
        public float RetrieveVisibilityRatioByWidth(float _xPos)
        {
            return RetrieveVisibilityRatio(topArea.RetrieveWidthWorldDistanceRatio(_xPos),
                bottomArea.RetrieveWidthWorldDistanceRatio(_xPos));
        }

        /// <summary>
        /// 上のエリアの上端（ワールド座標）
        /// </summary>
        public Vector3 GetTopAreaTopBoundary()
        {
            return topArea.TopRightWorldCorner;
        }

        /// <summary>
        /// 下のエリアの下端（ワールド座標）
        /// </summary>
        public Vector3 GetBottomAreaBottomBoundary()
        {
            return bottomArea.BottomLeftWorldCorner;
        }

        // The ratios are where the position lies across each area, 0 at its bottom (left) edge and 1 at its top (right) edge.
        protected float RetrieveVisibilityRatio(float _topAreaRatio, float _bottomAreaRatio)
        {
            if (_topAreaRatio > 1.0f)
                return 0.0f;
            if (_topAreaRatio >= 0.0f)
                return 1.0f - _topAreaRatio;
            if (_bottomAreaRatio > 1.0f)
                return 1.0f;
            if (_bottomAreaRatio >= 0.0f)
                return _bottomAreaRatio;
            return 0.0f;
        }
        #endregion
    }
}
