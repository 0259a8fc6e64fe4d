/*
 * Describes a rectangular area by its min and max corners, with edge flags, sight limits, camera
 * zoom settings and minimap data, plus helpers to copy or reshape those values.
 */
using Microsoft.Xna.Framework;

namespace Owlboy
{
	public class Room
	{
		public int minX;
		public int minY;
		public int maxX;
		public int maxY;

		public bool boundedTop;
		public bool boundedBottom;
		public bool boundedLeft;
		public bool boundedRight;
		/// <summary>
		/// Sight limits hold -1 until set through SetSight.
		/// </summary>
		public int SightXMin = -1;
		public int SightYMin = -1;
		public int SightXMax = -1;
		public int SightYMax = -1;
		public Rectangle miniMapSource;
		public Vector2 miniMapPos;
		public string name;
		public bool discovered;
		bool _active;
		public bool active 
		{
			get { return _active; }
			set { _active = value; }
		}

		public Room()
		{	
			active = true;
		}

		/// <summary>
		/// Unlike the parameterless constructor, this one leaves active false.
		/// </summary>
		public Room(int minx, int miny, int maxx, int maxy)
		{
			minX = minx;
			minY = miny;
			maxX = maxx;
			maxY = maxy;
		}

		public void TakeDimensions(Room other)
		{
			minX = other.minX;
			minY = other.minY;
			maxX = other.maxX;
			maxY = other.maxY;
		}

		/// <summary>
		/// Sets min and max sight to one point, so (40, 20) gives a 40..40 by 20..20 range.
		/// </summary>
		public void SetSight(int x, int y)
		{
			SightXMax = x;
			SightYMax = y;
			SightXMin = SightXMax;
			SightYMin = SightYMax;
		}

		public void SetSight(int xMin, int yMin, int xMax, int yMax)
		{
			SightXMin = xMin;
			SightYMin = yMin;
			SightXMax = xMax;
			SightYMax = yMax;
		}

		/// <summary>
		/// Uses the parameterless constructor, so the copy is active whatever this room's state.
		/// </summary>
		public Room CloneDimensions()
		{
			return new Room 
			{
				minX = this.minX,
				minY = this.minY,
				maxX = this.maxX,
				maxY = this.maxY
			};
		}

		/// <summary>
		/// Copies bounds, edge flags, activity, discovery, zoom and minimap fields; name, sight
		/// limits, priority and index keep their defaults, so sight comes back as -1.
		/// </summary>
		public Room Clone()
		{
			Room r = new Room 
			{ 
				active = this.active, 
				addCenteredFocusPoint = this.addCenteredFocusPoint,
				alwaysZoomOut = this.alwaysZoomOut,
				boundedBottom = this.boundedBottom, 
				boundedLeft = this.boundedLeft,
				boundedRight = this.boundedRight, 
				boundedTop = this.boundedTop, 
				discovered = this.discovered,
				maxX = this.maxX,
				maxY = this.maxY,
				maxZoom = this.maxZoom,
				minX = this.minX,
				minY = this.minY,
				miniMapPos = this.miniMapPos,
				miniMapSource = this.miniMapSource			
			};

			return r;
		}

		public Rectangle AsRect()
		{
			// Width and height are max minus min: minX 10 and maxX 50 give width 40.
			return new Rectangle(this.minX, this.minY, this.maxX - this.minX, this.maxY - this.minY); 
		}

		public void Resize(int x, int y, int x2, int y2)
		{
			minX = x;
			minY = y;
			maxX = x2;
			maxY = y2;
		}

		public bool addCenteredFocusPoint;
		public bool alwaysZoomOut;
		public float maxZoom;
		public int priority;
		public int index; 
	}
}
