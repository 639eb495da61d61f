using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine
{
    public class Partition : IPartition
    {
        public Partition(string id, string name, double width, double height, double offsetX, double offsetY)
        {
            Id = id;
            Name = name;
            Width = width;
            Height = height;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        public string Id { get; }

        public string Name { get; }

        public double Width { get; }

        public double Height { get; }

        public double OffsetX { get; }

        public double OffsetY { get; }
    }
}
