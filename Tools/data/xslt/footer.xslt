<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <!-- Pied de page des documents -->
  <xsl:param name="type"/>
  <xsl:template match="/export">
    <p>Gestion de compétition JUDO - <xsl:value-of select="competition/titre"/></p>
  </xsl:template>
</xsl:stylesheet>
