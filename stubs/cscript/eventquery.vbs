' Stand-in for the Windows script eventquery.vbs: the cscript.exe beside it (stubs/cscript) does its
' work on Mono, "cscript eventquery.vbs /fo TABLE /r <count> [/v] /l <log>" listing the newest entries
' of an event log from Mono's local event-log store (MONO_EVENTLOG_TYPE=local:<dir>).
