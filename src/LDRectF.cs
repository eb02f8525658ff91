namespace live2d
{
	internal struct LDRectF
	{
		internal float x;
		internal float y;
		internal float width;
		internal float height;

		internal void setRect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		internal void setRect(LDRectF rect)
		{
			setRect(rect.x, rect.y, rect.width, rect.height);
		}

		/// <summary>
		/// Grows every side: dx on the left and on the right, dy on the top and on the bottom.
		/// </summary>
		internal void expand(float dx, float dy)
		{
			x -= dx;
			y -= dy;
			width += dx * 2;
			height += dy * 2;
		}

		internal float getRight()
		{
			return x + width;
		}

		internal float getBottom()
		{
			return y + height;
		}
	}

	internal struct LDPointF
	{
	}
}
