namespace SensorViewer.Common.Configs
{
}
