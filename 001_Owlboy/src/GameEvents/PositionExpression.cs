namespace Owlboy.GameEvents
{
    public struct PositionExpression
    {
        public Dimension Axis;
        public int NumPart;
        public string SpriteID;

        public PositionExpression(int numPart)
        {
            NumPart = numPart;
            Axis = Dimension.None;
            SpriteID = null;
        }

        public PositionExpression(Dimension dim, int numPart, string spriteID)
        {
            Axis = dim;
            NumPart = numPart;
            SpriteID = spriteID;
        }

        public override string ToString()
        {
            if (SpriteID != null)
            {
                switch (Axis)
                {
                    case Dimension.X:
                        if (NumPart != 0)
                        {
                            var sign = NumPart >= 0 ? "+" : "-";
                            return $"{SpriteID}.X{sign}{System.Math.Abs((long)NumPart)}";
                        }

                        return $"{SpriteID}.X";
                    case Dimension.Y:
                        if (NumPart != 0)
                        {
                            var sign = NumPart >= 0 ? "+" : "-";
                            return $"{SpriteID}.Y{sign}{System.Math.Abs((long)NumPart)}";
                        }

                        return $"{SpriteID}.Y";
                    case Dimension.None:
                        throw new System.ArgumentException("Position expression without a specified dimension.");
                    default:
                        return "";
                }
            }


            return NumPart.ToString();
        }
    }
}
