#!/bin/bash
# 启动微信 / 企查查替身（http://127.0.0.1:8091/）和启动程序（SOAP http://127.0.0.1:8080/DorveLioCRMService.svc，
# JSON http://127.0.0.1:8080/api/crm/CRMApi.svc）；先 dotnet build DorveLio.sln。Ctrl+C、kill 或在控制台按回车结束。
cd "$(dirname "$0")"
trap 'kill $stub $crm 2>/dev/null' EXIT
trap 'exit 130' INT TERM
mono stubs/WeChat/bin/Debug/net48/WeChatStub.exe < /dev/null &
stub=$!
mono 002_DorveLioWCFService/bin/Debug/net48/DorveLio.WCFService.exe <&0 &
crm=$!
wait $crm
