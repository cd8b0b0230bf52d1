/// <summary>
/// 设备控制的标准接口
/// 所有设备类（防护栏、窗帘、大门等）都必须实现此接口
/// </summary>
public interface IDeviceController
{
    /// <summary>
    /// 获取设备类型
    /// </summary>
    string GetDeviceType();
    
    /// <summary>
    /// 执行设备命令
    /// </summary>
    void ExecuteCommand(DeviceCommand command);
    
    /// <summary>
    /// 获取当前状态
    /// </summary>
    string GetCurrentStatus();
    
    /// <summary>
    /// 重置设备
    /// </summary>
    void ResetDevice();
}
