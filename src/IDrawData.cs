namespace live2d
{
	/// <summary>
	/// A drawable as the model context, the clip manager and other drawables drive it.
	/// </summary>
	public interface IDrawData
	{
		DrawDataID getDrawDataID();

		IDrawContext init(ModelContext mdc);

		void setupInterpolate(ModelContext mdc, IDrawContext cdata);

		void setupTransform(ModelContext mdc, IDrawContext cdata);

		void preDraw(DrawParam dp, ModelContext mdc, IDrawContext cdata);

		void draw(DrawParam dp, ModelContext mdc, IDrawContext cdata);
	}
}
