/*
 * Shows one cell of a grid-shaped texture on this renderer by setting the texture scale to a
 * single cell and moving the offset to the cell picked from a value read off another transform.
 * Start caches the material and cell size, which Update needs, and only logs if no node is set,
 * while Update then returns at once. UVAnimationMulti overrides GetValue to read any local
 * position, Euler rotation or scale axis instead of position X.
 */
using UnityEngine;

namespace DRARITEC.Crafties.ArtTools
{
	public class UVAnimation : MonoBehaviour
	{
		[SerializeField] protected Transform _animatedNode;
		[SerializeField] private int _gridWidth = 4;
		[SerializeField] private int _gridHeight = 4;
		[SerializeField] private int _indexOffset;
		/// <summary>
		/// Multiplies the value from GetValue before it becomes a cell index, so its sign sets
		/// which way the cells step.
		/// </summary>
		[SerializeField] private float _posXScale = -100;
		[SerializeField] private string _texture = "_MainTex";

		private Vector2 _cellSize;
		private Material _material;
		private Vector2 _prevOffset;


		public void Start()
		{
			if (_animatedNode == null)
			{
				Debug.LogError("Animated node not set!", this);
				return;
			}
			_cellSize = new Vector2(1.0f / _gridWidth, 1.0f / _gridHeight);
			_material = GetComponent<Renderer>().material;
			_material.SetTextureScale(_texture, _cellSize);
			_prevOffset = _material.GetTextureOffset(_texture);
		}

		public void Update()
		{
			if (_animatedNode == null)
				return;

			var value = GetValue() * _posXScale;
			// Adding 0.5 before truncating rounds non-negative sums to the nearest index, e.g. 2.6
			// becomes 3.
			var currIndex = (int)(_indexOffset + value + 0.5f);
			var animOffset = GetCellOffset(currIndex);

			// A half-cell threshold means any change of cell rewrites the offset, while an
			// unchanged cell skips the material write.
			if (animOffset.x - _prevOffset.x > _cellSize.x/2 || animOffset.x - _prevOffset.x < -_cellSize.x / 2 ||
				animOffset.y - _prevOffset.y > _cellSize.y/2 || animOffset.y - _prevOffset.y < -_cellSize.y / 2)
			{
				_material.SetTextureOffset(_texture, animOffset);
				_prevOffset = animOffset;
			}
		}

		protected virtual float GetValue()
		{
			return _animatedNode.transform.localPosition.x;
		}

		private Vector2 GetCellOffset(int cellIndex)
		{
			// Cells run row by row, e.g. in a 4-wide grid index 6 is row 1, column 2, offset (0.5,
			// 0.25).
			int row = cellIndex / _gridWidth;
			int column = cellIndex - row * _gridWidth;
			return new Vector2(column * _cellSize.x, row * _cellSize.y);
		}
	}

	internal class UVAnimationMulti : UVAnimation
	{
		public enum AnimatedAttribute
		{
			TranslateX, TranslateY, TranslateZ,
			RotateX, RotateY, RotateZ,
			ScaleX, ScaleY, ScaleZ
		};

		[SerializeField] private AnimatedAttribute _attribute;

		protected override float GetValue()
		{
			switch (_attribute)
			{
				case AnimatedAttribute.TranslateX: return _animatedNode.transform.localPosition.x;
				case AnimatedAttribute.TranslateY: return _animatedNode.transform.localPosition.y;
				case AnimatedAttribute.TranslateZ: return _animatedNode.transform.localPosition.z;

				case AnimatedAttribute.RotateX: return _animatedNode.transform.localRotation.eulerAngles.x;
				case AnimatedAttribute.RotateY: return _animatedNode.transform.localRotation.eulerAngles.y;
				case AnimatedAttribute.RotateZ: return _animatedNode.transform.localRotation.eulerAngles.z;

				case AnimatedAttribute.ScaleX: return _animatedNode.transform.localScale.x;
				case AnimatedAttribute.ScaleY: return _animatedNode.transform.localScale.y;
				case AnimatedAttribute.ScaleZ: return _animatedNode.transform.localScale.z;

				default: return _animatedNode.transform.localPosition.x;
			}
		}
	}
}
