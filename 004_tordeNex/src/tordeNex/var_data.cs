namespace tordeNex
{
    /// <summary>
    /// The parameters sent with each command to the robot, as Scratch's variables set them.
    /// </summary>
    public class var_data
    {
        public byte speed;
        public byte rotation;
        public byte time;
        public byte distance;
        public byte rotation_axis;
        public byte radius;
        public byte frequency;
    }
}
