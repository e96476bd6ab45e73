# Opens the server's HTTPS port to the laboratory's computers; -Remove takes the rule away again.
param([int]$Port, [switch]$Remove)
$name = 'ShowDay Lab Pro Server'
Remove-NetFirewallRule -DisplayName $name -ErrorAction SilentlyContinue
if (-not $Remove) {
    New-NetFirewallRule -DisplayName $name -Direction Inbound -Protocol TCP -LocalPort $Port -Action Allow -ErrorAction Stop | Out-Null
}
