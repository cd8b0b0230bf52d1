// 注意：这个文件不要放任何UnityEngine相关的类，保持纯接口
public interface IDeviceController
{
    // 所有设备必须实现的方法
    void ExecuteCommand(DeviceCommand command);
    string GetDeviceType();
    string GetCurrentStatus();
    void ResetDevice();
}
